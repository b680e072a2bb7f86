/*
 * Runs the mod against the stubs. The constructor rebuilds itemdatabase.d and mainscript.M and
 * clears the mod's static engine sounds, so scripts and clips from an earlier test never carry
 * over. A typical test calls dbLoad, spawns copies of database objects, calls a script's Update by
 * hand (nothing else calls it), then checks the changed tree. Two tests point ModsFolder at a
 * temporary copy of the assets with some files left out, and Dispose sets it back to null so later
 * tests read the build output's assets.
 */
using System;
using System.IO;
using System.Linq;
using TLDLoader;
using UnityEngine;
using Xunit;
using static Jeep.Jeep;

// The mod's loading flags are static, so these tests stay in one class: xunit runs them one at a time.
public class JeepTests : IDisposable
{
    // Seeds whose roll, Random(idInSave).Next(0, 100), falls under 40 and over it.
    const int CanvasRoll = 1, NoCanvasRoll = 2;

    public JeepTests()
    {
        itemdatabase.Create();
        mainscript.M = new GameObject().AddComponent<mainscript>();
        engineIdle = engineVroom = null;
    }

    public void Dispose() => ModLoader.ModsFolder = null;

    /// <summary>
    /// Sets idInSave only where the copy has a tosaveitemscript, that is on the cars, and always
    /// overwrites the copied value, with 0 by default.
    /// </summary>
    static GameObject Spawn(GameObject original, int idInSave = 0)
    {
        var spawned = UnityEngine.Object.Instantiate(original);
        var save = spawned.GetComponent<tosaveitemscript>();
        if (save != null) save.idInSave = idInSave;
        return spawned;
    }

    /// <summary>
    /// child is a path from the root, so nested names such as Slots/RoofSlot work.
    /// </summary>
    static bool Has(GameObject root, string child) => root.transform.Find(child) != null;

    /// <summary>A mods folder whose assets lack the files that end with the given text.</summary>
    static string ModsFolderWithout(string ending)
    {
        var mods = Directory.CreateTempSubdirectory().FullName;
        // This mirrors the ModsFolder/Assets/<mod ID> layout that GetModAssetsFolder builds, with
        // Jeep as the last folder.
        var assets = Directory.CreateDirectory(Path.Combine(mods, "Assets", "Jeep")).FullName;
        // Copies the top-level asset files from the build output, dropping any whose path ends
        // with ending: '.wav' drops every sound, while 'Seats.obj' drops one mesh.
        foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Assets", "Jeep")).Where(f => !f.EndsWith(ending)))
        {
            File.Copy(file, Path.Combine(assets, Path.GetFileName(file)));
        }
        return mods;
    }

    [Fact]
    public void DbLoadLoadsTheAssetsAndGivesTheDatabaseObjectsTheirScripts()
    {
        new Jeep.Jeep().dbLoad();

        // These statics of Jeep.Jeep come in through using static. DownloadHandlerAudioClip names
        // a clip after its file without the extension.
        Assert.Equal(("idle", "vroom"), (engineIdle?.name, engineVroom?.name));
        Assert.NotNull(itemdatabase.d.gcar04full.GetComponent<JeepScript>());
        Assert.NotNull(itemdatabase.d.gcar04.GetComponent<JeepScript>());
        Assert.NotNull(itemdatabase.d.gcar04engine.GetComponent<JeepEngineScript>());
        Assert.NotNull(itemdatabase.d.gcar04hood.GetComponent<JeepHoodScript>());
        Assert.NotNull(itemdatabase.d.gcar04trunk.GetComponent<JeepTrunkScript>());
    }

    [Fact]
    public void OnLoadGivesKubelCarsInTheSceneJeepScript()
    {
        // The car is spawned before dbLoad, so it comes without JeepScript and only OnLoad can
        // give it one.
        var car = Spawn(itemdatabase.d.gcar04);
        mainscript.M.Cars.Add(car.GetComponent<carscript>());
        var mod = new Jeep.Jeep();
        mod.dbLoad();

        mod.OnLoad();

        Assert.NotNull(car.GetComponent<JeepScript>());
    }

    [Fact]
    public void OnLoadLeavesSavedGamesOtherCarTypesAndConvertedCarsAlone()
    {
        var sceneCar = Spawn(itemdatabase.d.gcar04);
        var otherType = Spawn(itemdatabase.d.gcar03k);
        var mod = new Jeep.Jeep();
        mod.dbLoad();
        // This one is copied after dbLoad, so it already carries the JeepScript the database
        // object got, and Assert.Single below checks that OnLoad does not add a second.
        var converted = Spawn(itemdatabase.d.gcar04);
        mainscript.M.Cars.AddRange(new[] {sceneCar, converted, otherType}.Select(car => car.GetComponent<carscript>()));

        // With load true, OnLoad changes nothing. The same mod's OnLoad then runs again with load
        // false.
        mainscript.M.load = true;
        mod.OnLoad();
        Assert.Null(sceneCar.GetComponent<JeepScript>());

        mainscript.M.load = false;
        mod.OnLoad();
        Assert.Single(converted.GetComponents<JeepScript>());
        Assert.Null(otherType.GetComponent<JeepScript>());
    }

    [Fact]
    public void JeepScriptReworksAPlayersCar04Full()
    {
        new Jeep.Jeep().dbLoad();
        var car = Spawn(itemdatabase.d.gcar04full, CanvasRoll);

        car.GetComponent<JeepScript>().Update();

        var t = car.transform;
        Assert.True(Has(car, "Body_PaintGameObject(Clone)") && Has(car, "SeatsGameObject(Clone)"));
        Assert.False(t.Find("Kaszni").gameObject.activeSelf);
        // GetComponentInChildren starts at the object itself, so for car.transform it finds the
        // root's own partconditionscript and for PartConMetals the one on that node.
        foreach (var (clone, condition) in new[] {("Body_Paint", car.transform), ("Chassis", t.Find("PartConMetals")), ("Seats", t.Find("PartConLeather")), ("Seats_Trim", t.Find("PartConMetals"))})
            Assert.Contains(t.Find(clone + "GameObject(Clone)").GetComponent<MeshRenderer>(), condition.GetComponentInChildren<partconditionscript>().renderers);
        Assert.DoesNotContain(t.Find("Kaszni/body").GetComponent<MeshRenderer>(), car.GetComponent<partconditionscript>().renderers);
        var script = car.GetComponent<carscript>();
        Assert.Equal(new[] {"RL", "RR", "FL", "FR"}, script.WHDriven.Select(wheel => wheel.name));
        Assert.Equal(new[] {-7.82f, 0, 6.4f, 3.09f, 1.69f, 1.0f}, script.gears.Select(gear => gear.ratio));
        Assert.Equal(1320, car.GetComponent<massScript>().mass);
        Assert.Equal(0.1f, car.GetComponent<setcenterofmass>().centerOfMass.y, 3);
        Assert.Equal(0.03f, car.GetComponent<tankscript>().F.amounts[(int)mainscript.fluidenum.oil]);
        Assert.Equal(0.375f, t.Find("Slots/RadioSlot").localPosition.x);
        Assert.False(t.Find("Slots/RoofSlot").gameObject.activeSelf || t.Find("Slots/Badges").gameObject.activeSelf);
        Assert.False(t.Find("Slots/RoofSlot/RoofRack").gameObject.activeSelf);
        Assert.True(Has(car, "Windshield/Windshield_GlassGameObject(Clone)"));
        Assert.All(script.headlights, slot => Assert.True(slot.part.p.crafted));
        Assert.Equal(2, script.headlights.Count);
        // GetComponentsInChildren skips inactive objects, so boxes under hidden nodes do not count
        // towards the 35.
        Assert.Equal(35, car.GetComponentsInChildren<BoxCollider>().Count(box => box.name == "CustomCol"));
        Assert.False(t.Find("Colliders/Body").gameObject.activeSelf);
        Assert.True(Has(car, "CanvasGameObject(Clone)"));
        Assert.NotNull(t.Find("Slots/HoodSlot/Car04Hood").GetComponent<JeepHoodScript>());
        Assert.NotNull(t.Find("Slots/TrunkSlot/Car04Trunk").GetComponent<JeepTrunkScript>());
        Assert.NotNull(t.Find("Slots/EngineSlot/Car04Engine").GetComponent<JeepEngineScript>());
    }

    [Fact]
    public void AICarsKeepTheirDrivetrainAndAlwaysGetTheCanvasPlayersByTheirRoll()
    {
        new Jeep.Jeep().dbLoad();
        // Both copies use the seed whose roll lands at 40 or more, so a canvas on the AI car can
        // only come from its being AI-driven.
        var aiCar = Spawn(itemdatabase.d.gcar04full, NoCanvasRoll);
        aiCar.AddComponent<AI_driverscript>();
        var playerCar = Spawn(itemdatabase.d.gcar04, NoCanvasRoll);

        aiCar.GetComponent<JeepScript>().Update();
        playerCar.GetComponent<JeepScript>().Update();

        Assert.True(Has(aiCar, "CanvasGameObject(Clone)"));
        Assert.Equal(4.43f, aiCar.GetComponent<carscript>().differentialRatio);
        Assert.Equal(750, aiCar.GetComponent<massScript>().mass);
        // The mounted engine was built apart from gcar04engine. It gets JeepEngineScript only
        // through JeepScript, which the player car's script adds (see the test above) and the AI
        // car's script does not.
        Assert.Null(aiCar.transform.Find("Slots/EngineSlot/Car04Engine").GetComponent<JeepEngineScript>());
        Assert.False(Has(playerCar, "CanvasGameObject(Clone)"));
        Assert.Equal(1320, playerCar.GetComponent<massScript>().mass);
    }

    [Fact]
    public void JeepEngineScriptReworksAnEngine()
    {
        new Jeep.Jeep().dbLoad();
        var engine = Spawn(itemdatabase.d.gcar04engine);

        engine.GetComponent<JeepEngineScript>().Update();

        var t = engine.transform;
        Assert.True(Has(engine, "Move/Engine_MetalGameObject(Clone)") && Has(engine, "Move/Fan/Engine_FanGameObject(Clone)"));
        Assert.False(t.Find("Move/Engine").gameObject.activeSelf || t.Find("Move/OilTank").gameObject.activeSelf);
        Assert.False(t.Find("Collider/Collider (1)").gameObject.activeSelf);
        Assert.Equal(1.5f, t.Find("Collider").localScale.y);
        var script = engine.GetComponent<enginescript>();
        Assert.True(script.twostroke);
        Assert.Equal((0.02f, 0.3f), (script.oilTolerationMin, script.oilTolerationMax));
        // amounts is indexed by fluidenum, so this reads as 0.777 oil and 13 benzin.
        Assert.Equal(new[] {0.777f, 13}, script.FuelConsumption.amounts);
        Assert.Equal(28, script.FuelConsumption.maxC);
        // keys comes back sorted by time, so the order of the tuples matters.
        Assert.Equal(new[] {(1600f, 75f), (3200f, 100f), (4800f, 87.5f)}, script.torqueCurve.keys.Select(key => (key.time, key.value)));
        Assert.Equal(4800, script.maxRpm);
        // The stub's Engine names clips "<engine name> <sound>", so the start and stop sounds come
        // from the bus and bike engines, and idle and vroom come from the mod's files.
        Assert.Equal(new[] {"Bus02Engine start", "Bike01Engine stop", "idle", "vroom"},
            new[] {script.SStart, script.SStop, script.SAlap, script.SMotor}.Select(source => source.clip.name));
    }

    [Fact]
    public void JeepHoodScriptReworksAHood()
    {
        new Jeep.Jeep().dbLoad();
        var hood = Spawn(itemdatabase.d.gcar04hood);

        hood.GetComponent<JeepHoodScript>().Update();

        Assert.False(hood.GetComponent<MeshRenderer>().enabled);
        Assert.True(Has(hood, "HoodRot/Hood/Body_HoodGameObject(Clone)"));
        Assert.Contains(hood.transform.Find("HoodRot/Hood/Body_HoodGameObject(Clone)").GetComponent<MeshRenderer>(), hood.GetComponent<partconditionscript>().renderers);
        Assert.False(hood.transform.Find("HoodRot/Hood/Collider/Collider (2)").gameObject.activeSelf);
        Assert.Equal(342, hood.transform.Find("HoodRot/Hood/Collider").localEulerAngles.y);
    }

    [Fact]
    public void JeepTrunkScriptReworksATrunk()
    {
        new Jeep.Jeep().dbLoad();
        var trunk = Spawn(itemdatabase.d.gcar04trunk);

        trunk.GetComponent<JeepTrunkScript>().Update();

        Assert.All(new[] {trunk.transform, trunk.transform.Find("TrunkRot/Trunk")}, t => Assert.False(t.GetComponent<MeshRenderer>().enabled));
        Assert.True(Has(trunk, "TrunkRot/Trunk/Body_HoodAltGameObject(Clone)"));
        // The trunk's mesh has been taken out of the DartConDarkMetal condition list.
        Assert.Empty(trunk.transform.Find("DartConDarkMetal").GetComponent<partconditionscript>().renderers);
        Assert.Equal(164, trunk.transform.Find("TrunkRot/Trunk/Collider").localEulerAngles.y);
    }

    [Fact]
    public void AMissingMeshStopsTheLoadAndNothingIsChanged()
    {
        // abortLoading is a private static field that nothing else resets, so the finally block
        // sets it back to false for the tests that follow.
        var abortLoading = typeof(Jeep.Jeep).GetField("abortLoading", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
        ModLoader.ModsFolder = ModsFolderWithout("Seats.obj");
        try
        {
            new Jeep.Jeep().dbLoad();
            var car = Spawn(itemdatabase.d.gcar04full, CanvasRoll);
            var engine = Spawn(itemdatabase.d.gcar04engine);

            car.GetComponent<JeepScript>().Update();
            engine.GetComponent<JeepEngineScript>().Update();

            Assert.True(car.transform.Find("Kaszni").gameObject.activeSelf);
            Assert.Equal(750, car.GetComponent<massScript>().mass);
            Assert.False(engine.GetComponent<enginescript>().twostroke);
            // The sounds were not loaded either, so the engine sound statics stay as the
            // constructor cleared them.
            Assert.Null(engineIdle);
        }
        finally { abortLoading.SetValue(null, false); }
    }

    [Fact]
    public void AMissingSoundLeavesTheEnginesOwnSounds()
    {
        ModLoader.ModsFolder = ModsFolderWithout(".wav");
        new Jeep.Jeep().dbLoad();
        var engine = Spawn(itemdatabase.d.gcar04engine);

        engine.GetComponent<JeepEngineScript>().Update();

        var script = engine.GetComponent<enginescript>();
        Assert.True(script.twostroke);
        // With no .wav files, the engine keeps the clips the stub gave it, named "Car04Engine
        // idle" and "Car04Engine motor", while the rest of the rework still happens.
        Assert.Equal(("Car04Engine idle", "Car04Engine motor"), (script.SAlap.clip.name, script.SMotor.clip.name));
    }
}
