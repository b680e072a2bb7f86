// Plays the host's part, as the game, its mod loader and the engine do: sets up the game, loads the
// mod, spawns cars and parts, runs a few frames, then prints what the mod did to each of them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

// Builds itemdatabase.d first, because dbLoad and every Spawn below read its objects, and Spawn
// copies them along with their whole trees.
itemdatabase.Create();
mainscript.M = new GameObject {name = "mainscript"}.AddComponent<mainscript>();
var scene = new List<GameObject>();
// Copies a database object and records the copy. Only objects in scene are updated and printed,
// never the database originals.
GameObject Spawn(GameObject original)
{
    var spawned = UnityEngine.Object.Instantiate(original);
    scene.Add(spawned);
    return spawned;
}

// A kubel car that stands in the scene before the mod loads.
Spawn(itemdatabase.d.gcar04);

var mod = new Jeep.Jeep();
Console.WriteLine($"Mod {mod.ID}: {mod.Name} by {mod.Author}, version {mod.Version}");
// dbLoad runs only if the mod sets LoadInDB, which the Mod base class leaves false.
if (mod.LoadInDB) mod.dbLoad();

// These are spawned after dbLoad, so they carry the scripts dbLoad put on the database objects,
// unlike the first car. idInSave 1 is the seed the tests use for a roll that gets the canvas.
Spawn(itemdatabase.d.gcar04full).GetComponent<tosaveitemscript>().idInSave = 1;
// This copy gets an AI driver. The tests show that such cars keep their drivetrain and mass.
Spawn(itemdatabase.d.gcar04).AddComponent<AI_driverscript>();
Spawn(itemdatabase.d.gcar03k);
Spawn(itemdatabase.d.gcar04engine);
Spawn(itemdatabase.d.gcar04hood);
Spawn(itemdatabase.d.gcar04trunk);
mainscript.M.Cars.AddRange(scene.Select(o => o.GetComponent<carscript>()).Where(car => car != null));
Console.WriteLine("Cars: " + string.Join(", ", mainscript.M.Cars.Select(car => $"{car.name} ({car.carType})")));

// OnLoad leaves every car alone while load is true, as during a saved game's load, so load is
// cleared first.
mainscript.M.load = false;
mod.OnLoad();

for (var frame = 0; frame < 3; ++frame)
{
    // Inactive roots and children are skipped. The list is fixed before any Update runs, so a
    // component added during a frame first runs in the next one.
    var behaviours = scene.Where(o => o.activeSelf).SelectMany(o => o.GetComponentsInChildren<MonoBehaviour>()).ToList();
    foreach (var behaviour in behaviours.Where(b => b.enabled))
    {
        // Found by reflection, including private methods. A behaviour without a parameterless
        // Update gets null here and is passed over.
        var update = behaviour.GetType().GetMethod("Update", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
        // A throwing Update is printed and the loop goes on with the rest.
        try { update?.Invoke(behaviour, null); }
        catch (TargetInvocationException e) { Console.WriteLine($"{behaviour.name}: {e.InnerException}"); }
    }
}

string Sound(AudioSource source) => source?.clip?.name ?? "none";
void Print(Transform t, string indent)
{
    var p = t.localPosition;
    Console.WriteLine($"{indent}{t.name}{(t.gameObject.activeSelf ? "" : " [hidden]")} ({p.x:0.###}, {p.y:0.###}, {p.z:0.###})");
    for (var i = 0; i < t.childCount; ++i) Print(t.GetChild(i), indent + "  ");
}

foreach (var root in scene)
{
    Console.WriteLine();
    Print(root.transform, "");
    var car = root.GetComponent<carscript>();
    if (car != null)
    {
        Console.WriteLine($"* driven wheels: {string.Join(", ", car.WHDriven.Select(w => w.name))}");
        // Cars built without gears, such as Car03K, hold null there, hence the empty array.
        Console.WriteLine($"* differential {car.differentialRatio:0.###}, gears {string.Join(" ", (car.gears ?? new carscript.gear[0]).Select(g => g.ratio))}");
        // The ?. leaves a blank for roots that lack those scripts.
        Console.WriteLine($"* mass {root.GetComponent<massScript>()?.mass}, oil in the tank {root.GetComponent<tankscript>()?.F.amounts[(int)mainscript.fluidenum.oil]}");
        Console.WriteLine($"* headlights: {string.Join(", ", car.headlights.Select(h => $"{h.name} holding {h.part?.name}"))}");
        // Find matches the exact name among direct children, so only a canvas placed directly
        // under the root counts.
        Console.WriteLine($"* canvas: {(root.transform.Find("CanvasGameObject(Clone)") != null ? "yes" : "no")}");
    }
    foreach (var engine in root.GetComponentsInChildren<enginescript>())
    {
        var fuel = engine.FuelConsumption;
        Console.WriteLine($"* engine {engine.name}: two-stroke {engine.twostroke}, oil toleration {engine.oilTolerationMin}-{engine.oilTolerationMax}, " +
            $"fuel {fuel.amounts[(int)mainscript.fluidenum.benzin]} benzin + {fuel.amounts[(int)mainscript.fluidenum.oil]} oil of {fuel.maxC}");
        Console.WriteLine($"* torque {string.Join(" ", engine.torqueCurve.keys.Select(k => $"{k.time}:{k.value}"))}, max rpm {engine.maxRpm}");
        Console.WriteLine($"* sounds: start {Sound(engine.SStart)}, stop {Sound(engine.SStop)}, idle {Sound(engine.SAlap)}, motor {Sound(engine.SMotor)}");
    }
}
