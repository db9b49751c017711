using System;
using System.IO;
using Xunit;

namespace WledAgent.Tests;

// One class: XDG_CONFIG_HOME, where Mono finds ApplicationData and its DPAPI key, is process-wide.
public class CredentialStoreTests
{
    // A new folder stands for a new user, with a config and a DPAPI key of its own.
    static string NewUser()
    {
        var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
        return Path.Combine(dir, "WledAgent", "config.json");
    }

    [Fact]
    public void SaveWritesIndentedJsonWithoutPlainPasswordOverEarlierLogin()
    {
        var path = NewUser();
        CredentialStore.Save("old@example.org", "old");
        CredentialStore.Save("me@example.org", "hunter2");
        var json = File.ReadAllText(path);
        Assert.Contains("\n  \"Email\": \"me@example.org\"", json.Replace("\r", ""));
        Assert.DoesNotContain("hunter2", json);
    }

    [Fact]
    public void LoadReturnsSavedLogin()
    {
        NewUser();
        CredentialStore.Save("me@example.org", "hunter2");
        Assert.Equal(("me@example.org", "hunter2"), CredentialStore.Load());
    }

    [Fact]
    public void DeleteRemovesLoginAndIgnoresMissingFile()
    {
        var path = NewUser();
        CredentialStore.Save("me@example.org", "hunter2");
        CredentialStore.Delete();
        Assert.False(File.Exists(path));
        CredentialStore.Delete();
    }

    [Fact]
    public void LoadReturnsNullForMissingOrUnreadableLogin()
    {
        var path = NewUser();
        Assert.Null(CredentialStore.Load());
        CredentialStore.Save("me@example.org", "hunter2");
        foreach (var json in new[] {
            File.ReadAllText(path).Replace("me@example.org", " "), "{\"Email\":\"me@example.org\"}",
            "{", "{\"Email\":\"me@example.org\",\"EncryptedPassword\":\"not base64!\"}" })
        {
            File.WriteAllText(path, json);
            Assert.Null(CredentialStore.Load());
        }

        // Mono keeps the user's DPAPI key for the life of an AppDomain, so another user saves from
        // a domain of its own; this domain's key cannot decrypt that blob.
        NewUser();
        AppDomain.CreateDomain("other", null, AppDomain.CurrentDomain.SetupInformation)
            .DoCallBack(() => CredentialStore.Save("me@example.org", "hunter2"));
        Assert.Null(CredentialStore.Load());
    }
}
