/*
 * Keeps a single email and password pair in a JSON file under the user's application data folder:
 * Save encrypts and Base64-encodes the password, Load reverses both steps, and Delete removes the
 * file.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace WledAgent;

record AgentConfig(string Email, string EncryptedPassword);

/// <summary>
/// Stores the login as JSON-serialized <c>AgentConfig</c>. The password is encrypted with
/// DPAPI (CurrentUser scope) so it can only be decrypted by the same Windows user account.
/// </summary>
static class CredentialStore
{
    /// <summary>
    /// Recomputed on every access, so each method resolves the same path on its own.
    /// </summary>
    static string ConfigPath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "WledAgent", "config.json");

    public static (string Email, string Password)? Load()
    {
        // A missing file means nothing has been saved yet, so it returns null instead of throwing.
        if (!File.Exists(ConfigPath)) return null;
        try
        {
            var json = File.ReadAllText(ConfigPath);
            var cfg = JsonSerializer.Deserialize<AgentConfig>(json);
            // A file with a blank email or password is treated as if no login were saved.
            if (cfg is null || string.IsNullOrWhiteSpace(cfg.Email) ||
                string.IsNullOrWhiteSpace(cfg.EncryptedPassword))
                return null;

            var protectedBytes = Convert.FromBase64String(cfg.EncryptedPassword);
            var decrypted = ProtectedData.Unprotect(protectedBytes, null,
                DataProtectionScope.CurrentUser);
            return (cfg.Email, Encoding.UTF8.GetString(decrypted));
        }
        catch
        {
            // Any failure is reported as no saved login rather than thrown, including malformed
            // JSON, invalid Base64, or a blob encrypted by another account.
            return null;
        }
    }

    public static void Save(string email, string password)
    {
        var protectedBytes = ProtectedData.Protect(Encoding.UTF8.GetBytes(password), null,
            DataProtectionScope.CurrentUser);
        var cfg = new AgentConfig(email, Convert.ToBase64String(protectedBytes));

        var json = JsonSerializer.Serialize(cfg, new JsonSerializerOptions { WriteIndented = true });
        // Creates the WledAgent folder on the first save; an existing file is overwritten whole.
        Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath)!);
        File.WriteAllText(ConfigPath, json);
    }

    public static void Delete()
    {
        // Calling this when no file exists is not an error.
        if (File.Exists(ConfigPath)) File.Delete(ConfigPath);
    }
}
