using System;
using WledAgent;

// Usage: EMAIL PASSWORD saves a login, "delete" deletes it; every run then prints what Load returns.
if (args.Length == 2) CredentialStore.Save(args[0], args[1]);
else if (args.Length == 1 && args[0] == "delete") CredentialStore.Delete();

var login = CredentialStore.Load();
Console.WriteLine(login is { } l ? $"{l.Email} {l.Password}" : "No saved login.");
