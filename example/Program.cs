// Plays the phone app's part: calls each part of the library with what the command line gives.
// Usage: dotnet run --project example -- NAME VALUE [VERSION-ADDRESS]
using System;
using System.IO;
using System.Threading;
using NorthernLights;
using NorthernLights.Controls;
using NorthernLights.Encryption;

if (args.Length < 2)
{
    Console.WriteLine("usage: Example NAME VALUE [VERSION-ADDRESS]");
    return;
}
string name = args[0], value = args[1], address = args.Length > 2 ? args[2] : "";
// The phone runs an app in its own folder, where its WMAppManifest.xml lies.
Directory.SetCurrentDirectory(AppContext.BaseDirectory);

StateVariables.Set(name, value);
Console.WriteLine($"session state: {name} = {StateVariables.Get<string>(name)}");

Console.WriteLine($"persistent, from the last run: {name} = {PersistentVariables.Get<string>(name) ?? "(none)"}");
PersistentVariables.Set(name, value);
Console.WriteLine($"persistent, now: {name} = {PersistentVariables.Get<string>(name)}");

ProtectData.Protect("passphrase", "protected_" + name, value);
Console.WriteLine($"protected and read back: {ProtectData.Unprotect<string>("passphrase", "protected_" + name)}");

string json = Serializer.WriteFromObject(new[] { name, value });
Console.WriteLine($"JSON: {json}, read back: {string.Join(" = ", Serializer.ReadToObject<string[]>(json))}");

Console.WriteLine($"app version: {VersionManagement.GetVersion()}");
using (var newer = new ManualResetEventSlim())
{
    VersionManagement.CheckForNewVersion(address, newer.Set);
    Console.WriteLine(newer.Wait(3000) ? $"a newer version is served at {address}" : "no newer version found");
}

var bar = new MyPerformanceProgressBar { IsBusy = true };
using (var queued = new ManualResetEventSlim())
{
    bar.Dispatcher.BeginInvoke(queued.Set);
    queued.Wait();
}
Console.WriteLine($"busy bar: IsBusy = {bar.IsBusy}, IsIndeterminate = {bar.IsIndeterminate}");

new DebugLogger().Write("example done for {0}", name);
