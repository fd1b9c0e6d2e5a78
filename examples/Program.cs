// Runs the example of one part: dotnet run --project examples -- <part> [arguments]
var examples = new Dictionary<string, Func<string[], Task>>
{
    ["001"] = Examples.FuotaPlatformEngineExample.Run,
    ["003"] = Examples.SelneNixExample.Run,
    ["004"] = Examples.NormeVanExample.Run,
    ["005"] = Examples.GarteNiaExample.Run,
    ["006"] = Examples.BeldeFenExample.Run,
    ["007"] = Examples.DrariRenExample.Run,
    ["008"] = Examples.ObroDorExample.Run,
    ["009"] = Examples.ObroTorExample.Run,
    ["010"] = Examples.MauiEspProvisioningExample.Run,
    ["011"] = Examples.AldeRoExample.Run,
    ["012"] = Examples.IxteTixExample.Run,
    ["013"] = Examples.BelvoZoExample.Run,
};
// A missing or unknown part prints the usage with every key and ends with exit code 1.
if (args.Length == 0 || !examples.TryGetValue(args[0], out var example))
{
    Console.WriteLine("Usage: dotnet run --project examples -- <" + string.Join('|', examples.Keys) + "> [arguments]");
    return 1;
}

// The part key is dropped; a key alone leaves an empty array.
await example(args[1..]);
return 0;
