// The host's part, as the game and its mod loader would play it: fills the game stand-in, spawns
// cars with their two front doors from the templates, loads FuryCabrio, runs Start on each item's
// mod component, then prints what became of each item.
// Usage: example <world seed> <number of cars> [load]
using System;
using System.Linq;
using UnityEngine;
using static FuryCabrio.FuryCabrio;

mainscript.M = new mainscript { seed = int.Parse(args[0]), load = args.Length > 2 && args[2] == "load" };
savedatascript.d = new savedatascript();
itemdatabase.d = new itemdatabase();
int cars = int.Parse(args[1]);

// Cars spawned before dbLoad reach the mod through OnLoad alone; those spawned after it carry the
// components the templates got. One null entry stands in the registry among them.
SpawnCars(cars / 2);
savedatascript.d.toSaveStuff[savedatascript.d.toSaveStuff.Count + 1] = null;

var mod = new FuryCabrio.FuryCabrio();
Console.WriteLine($"{mod.Name} {mod.Version} by {mod.Author}");
if (mod.LoadInDB)
{
    mod.dbLoad();
}
SpawnCars(cars - cars / 2);
mod.OnLoad();

foreach (tosaveitemscript item in savedatascript.d.toSaveStuff.Values.Where(item => item != null))
{
    item.GetComponent<CabrioVariant>()?.Start();
    item.GetComponent<CabrioLeftDoor>()?.Start();
    item.GetComponent<CabrioRightDoor>()?.Start();

    string[] placed = item.GetComponentsInChildren<MeshFilter>().Where(filter => filter.mesh.name.Contains("default"))
        .Select(filter => filter.gameObject.name + "=" + filter.mesh.name).ToArray();
    string[] hidden = item.GetComponentsInChildren<Transform>().Where(node => !node.gameObject.activeSelf)
        .Select(node => node.gameObject.name).ToArray();
    Console.WriteLine($"{item.gameObject.name} {item.idInSave}: "
        + (placed.Length == 0 ? "stock" : "cabrio; meshes " + string.Join(", ", placed))
        + (hidden.Length == 0 ? "" : "; hidden " + string.Join(", ", hidden)));
}

static void SpawnCars(int count)
{
    for (int i = 0; i < count; i++)
    {
        Spawn(itemdatabase.d.gcar07full);
        Spawn(itemdatabase.d.gcar07FLDoor);
        Spawn(itemdatabase.d.gcar07FRDoor);
    }
}

static void Spawn(GameObject template)
{
    tosaveitemscript item = GameObject.Instantiate(template).GetComponent<tosaveitemscript>();
    item.idInSave = savedatascript.d.toSaveStuff.Count + 1;
    savedatascript.d.toSaveStuff[item.idInSave] = item;
}
