/*
 * Stand-in for the game's own classes that src/Jeep.cs uses (global namespace, as in the game), not
 * the game itself: plain working members only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class itemdatabase : MonoBehaviour
{
    public enum CarType { kubel, sedan }

    public static itemdatabase d;
    public GameObject gcar04full, gcar04, gcar04engine, gcar04hood, gcar04trunk, gcar03k, gcar08c,
        gcar10Engine, gbus02engine, gbike01engine, gmediumroundheadlight;

    /// <summary>
    /// Builds the database objects that mods reach, laid out as in the game, and sets d. In the game
    /// they come with its scenes; here they are plain objects with plain values.
    /// </summary>
    public static itemdatabase Create()
    {
        d = new GameObject {name = "itemdatabase"}.AddComponent<itemdatabase>();
        d.gcar04full = Car04("Car04Full", true);
        d.gcar04 = Car04("Car04", false);
        d.gcar04engine = Car04Engine();
        d.gcar04hood = Car04Hood();
        d.gcar04trunk = Car04Trunk();

        d.gcar03k = new GameObject {name = "Car03K"};
        d.gcar03k.AddComponent<carscript>().carType = CarType.sedan;
        var centre = d.gcar03k.AddComponent<setcenterofmass>();
        centre.T = Node(d.gcar03k.transform, "CenterOfMass").transform;
        centre.T.localPosition = new Vector3(0, 0.35f, 0.1f);

        d.gcar08c = new GameObject {name = "Car08C"};
        Node<SkinnedMeshRenderer>(d.gcar08c.transform, "car08/convertible top").material = new Material {name = "convertible top"};

        d.gcar10Engine = new GameObject {name = "Car10Engine"};
        Node<MeshRenderer>(d.gcar10Engine.transform, "TMove/Cylinder.008").material = new Material {name = "engine metal"};
        Node<MeshRenderer>(d.gcar10Engine.transform, "TMove/Cylinder.024").material = new Material {name = "engine wires"};

        d.gbus02engine = Engine("Bus02Engine", 3000, 300, 400, 350).gameObject;
        d.gbike01engine = Engine("Bike01Engine", 7000, 8, 12).gameObject;

        var headlight = d.gmediumroundheadlight = Part("MediumRoundHeadlight");
        var lamp = headlight.GetComponent<partscript>();
        lamp.p.RB = headlight.AddComponent<Rigidbody>();
        lamp.p.cols.Add(Node<BoxCollider>(headlight.transform, "Collider"));
        lamp.localRotationAfterMount = new Vector3(0, 180, 0);
        var bulbSlot = Slot(headlight.transform, "BulbSlot");
        lamp.p.slots.Add(bulbSlot);
        var bulb = Part("Bulb");
        bulb.GetComponent<partscript>().p.cols.Add(Node<BoxCollider>(bulb.transform, "Collider"));
        Mount(bulbSlot, bulb);
        return d;
    }

    /// <summary>The child at the path, made with each missing object along it.</summary>
    static GameObject Node(Transform parent, string path)
    {
        foreach (var childName in path.Split('/'))
        {
            var child = parent.Find(childName);
            if (child == null) (child = new GameObject {name = childName}.transform).SetParent(parent, false);
            parent = child;
        }
        return parent.gameObject;
    }

    static T Node<T>(Transform parent, string path) where T : Component, new() => Node(parent, path).AddComponent<T>();

    static partslotscript Slot(Transform parent, string path)
    {
        var slot = Node<partslotscript>(parent, path);
        slot.T = slot.transform;
        return slot;
    }

    static GameObject Part(string name)
    {
        var part = new GameObject {name = name};
        part.AddComponent<partscript>().p = part.AddComponent<pickupable>();
        return part;
    }

    static void Mount(partslotscript slot, GameObject part)
    {
        part.transform.SetParent(slot.T, false);
        slot.part = part.GetComponent<partscript>();
        slot.part.slot = slot;
    }

    static GameObject Car04(string name, bool full)
    {
        var car = new GameObject {name = name};
        var t = car.transform;
        car.AddComponent<partconditionscript>().renderers.Add(Node<MeshRenderer>(t, "Kaszni/body"));
        var script = car.AddComponent<carscript>();
        car.AddComponent<massScript>().mass = 750;
        car.AddComponent<setcenterofmass>().T = Node(t, "CenterOfMass").transform;
        var tank = car.AddComponent<tankscript>().F;
        tank.maxC = 40;
        tank.ChangeOne(20, mainscript.fluidenum.benzin);
        car.AddComponent<tosaveitemscript>();
        Node<partconditionscript>(t, "PartConMetals").renderers.Add(Node<MeshRenderer>(t, "Kaszni/chassis"));
        Node<partconditionscript>(t, "PartConLeather").renderers.Add(Node<MeshRenderer>(t, "Kaszni/seats"));
        Node<MeshRenderer>(t, "Kaszni/windhield out").material = new Material {name = "glass"};

        foreach (var n in new[] {"InteriorLight", "InteractLight", "RL", "RR", "FL", "FR", "interior", "interior (1)"}) Node(t, "CarStuff/" + n);
        Node<MeshRenderer>(t, "CarStuff/TankCap/Cap");
        script.carType = CarType.kubel;
        script.WHDriven.AddRange(new[] {t.Find("CarStuff/RL"), t.Find("CarStuff/RR")});
        script.WHHandBrake.AddRange(new[] {t.Find("CarStuff/FL"), t.Find("CarStuff/FR")});
        script.differentialRatio = 4.43f;
        script.gears = new[] {-3.6f, 0, 3.6f, 2.07f, 1.25f, 0.85f}.Select(ratio => new carscript.gear {ratio = ratio}).ToArray();

        foreach (var n in new[] {"CoolantSlot", "HoodSlot", "TrunkSlot", "EngineSlot", "RadioSlot", "KMHSlot", "KMHSlot (1)", "KMHSlot (2)", "RoofSlot"}) Slot(t, "Slots/" + n);
        Node<MeshRenderer>(t, "Slots/EngineSlot/Muffler/muffler");
        Node(t, "Slots/Badges");
        if (full)
        {
            Mount(t.Find("Slots/EngineSlot").GetComponent<partslotscript>(), Car04Engine());
            Mount(t.Find("Slots/HoodSlot").GetComponent<partslotscript>(), Car04Hood());
            Mount(t.Find("Slots/TrunkSlot").GetComponent<partslotscript>(), Car04Trunk());
            var rack = Part("RoofRack");
            rack.AddComponent<attachTargetscript>().attachs.Add(Node<attachscript>(rack.transform, "AttachPoint"));
            Node<MeshRenderer>(rack.transform, "AttachPoint");
            Mount(Slot(rack.transform, "LampSlot"), Part("RoofLamp"));
            Mount(t.Find("Slots/RoofSlot").GetComponent<partslotscript>(), rack);
        }

        foreach (var n in new[] {"HandBrakeRot", "GasRot", "BrakeRot", "ClutchRot"}) Node(t, n);
        Node<MeshRenderer>(t, "VonoHorog/Cube");
        foreach (var n in new[] {"FrontSeat", "FrontSeat (1)", "FrontSeat (2)", "FrontSeat (3)", "FrontSeat (4)", "Body", "Roof"}) Node<BoxCollider>(t, "Colliders/" + n);
        foreach (var n in new[] {"steering wheel", "RH", "LH"}) Node(t, "SteeringWheelRot/SteeringWheel/" + n);
        return car;
    }

    static enginescript Engine(string name, float maxRpm, params float[] torques)
    {
        var engine = Part(name).AddComponent<enginescript>();
        engine.maxRpm = maxRpm;
        engine.oilTolerationMax = 0.05f;
        engine.FuelConsumption.maxC = 1;
        for (var i = 0; i < torques.Length; ++i) engine.torqueCurve.AddKey(new Keyframe(maxRpm * (i + 1) / torques.Length, torques[i]));
        AudioSource Sound(string sound)
        {
            var source = engine.gameObject.AddComponent<AudioSource>();
            source.clip = new AudioClip {name = name + " " + sound};
            return source;
        }
        engine.SStart = Sound("start");
        engine.SStop = Sound("stop");
        engine.SAlap = Sound("idle");
        engine.SMotor = Sound("motor");
        return engine;
    }

    static GameObject Car04Engine()
    {
        var engine = Engine("Car04Engine", 4000, 90, 120, 100).transform;
        foreach (var n in new[] {"Engine", "OilTank", "Fan/Blades"}) Node<MeshRenderer>(engine, "Move/" + n);
        Node<BoxCollider>(engine, "Collider");
        Node<BoxCollider>(engine, "Collider/Collider (1)");
        return engine.gameObject;
    }

    static GameObject Car04Hood()
    {
        var hood = Part("Car04Hood");
        hood.AddComponent<partconditionscript>().renderers.Add(hood.AddComponent<MeshRenderer>());
        foreach (var n in new[] {"Collider", "Collider/Collider (1)", "Collider/Collider (2)"}) Node<BoxCollider>(hood.transform, "HoodRot/Hood/" + n);
        return hood;
    }

    static GameObject Car04Trunk()
    {
        var trunk = Part("Car04Trunk");
        trunk.AddComponent<partconditionscript>().renderers.Add(trunk.AddComponent<MeshRenderer>());
        Node<partconditionscript>(trunk.transform, "DartConDarkMetal").renderers.Add(Node<MeshRenderer>(trunk.transform, "TrunkRot/Trunk"));
        Node<BoxCollider>(trunk.transform, "TrunkRot/Trunk/Collider");
        return trunk;
    }
}

public class mainscript : MonoBehaviour
{
    public enum fluidenum { oil, benzin }

    public enum defFallOffChance { normal, no }

    public static mainscript M;
    /// <summary>True while a saved game is being loaded.</summary>
    public bool load;
    public List<carscript> Cars = new List<carscript>();

    public class fluidcontainer
    {
        public float maxC;
        public float[] amounts = new float[Enum.GetValues(typeof(fluidenum)).Length];

        public void ChangeOne(float amount, fluidenum fluid) => amounts[(int)fluid] += amount;
    }

    /// <summary>Keeps what a Rigidbody held while the part is mounted without one.</summary>
    public class RBStore
    {
        public float mass;
        public RBStore(Rigidbody rb) => mass = rb.mass;
    }
}

public class carscript : MonoBehaviour
{
    public class gear
    {
        public float ratio;
    }

    public itemdatabase.CarType carType;
    public List<Transform> WHDriven = new List<Transform>();
    public List<Transform> WHHandBrake = new List<Transform>();
    public float differentialRatio;
    public gear[] gears;
    public List<partslotscript> headlights = new List<partslotscript>();
}

public class partconditionscript : MonoBehaviour
{
    public List<Renderer> renderers = new List<Renderer>();
    /// <summary>The look of the part's current condition.</summary>
    public Material material;

    public void Refresh()
    {
        foreach (var renderer in renderers) renderer.material = material;
    }
}

public class partslotscript : MonoBehaviour
{
    public partscript part;
    public Transform T;
    public bool cantUnCraft;
}

public class partscript : MonoBehaviour
{
    public pickupable p;
    public Transform T;
    public partslotscript slot;
    public Vector3 localRotationAfterMount;
    public mainscript.defFallOffChance fallOffCategory;

    public void Crafted(bool crafted) => p.crafted = crafted;
}

/// <summary>The part as a loose object: its body, colliders and the slots on it.</summary>
public class pickupable : MonoBehaviour
{
    public Rigidbody RB;
    public mainscript.RBStore RBs;
    public bool crafted;
    public List<Collider> cols = new List<Collider>();
    public List<partslotscript> slots = new List<partslotscript>();

    public void Crafted() => crafted = true;
}

public class attachTargetscript : MonoBehaviour
{
    public List<attachscript> attachs = new List<attachscript>();
}

/// <summary>A point that something can be fixed onto.</summary>
public class attachscript : MonoBehaviour {}

/// <summary>The game puts it on cars that its AI drives.</summary>
public class AI_driverscript : MonoBehaviour {}

public class massScript : MonoBehaviour
{
    public float mass;
    public void SetMass(float newMass) => mass = newMass;
}

public class setcenterofmass : MonoBehaviour
{
    public Transform T;
    public Vector3 centerOfMass;
    public void SetCenterOfMass() => centerOfMass = T.localPosition;
}

public class tankscript : MonoBehaviour
{
    public mainscript.fluidcontainer F = new mainscript.fluidcontainer();
}

public class tosaveitemscript : MonoBehaviour
{
    public int idInSave;
}

public class enginescript : MonoBehaviour
{
    public bool twostroke;
    public float oilTolerationMin, oilTolerationMax, maxRpm;
    public mainscript.fluidcontainer FuelConsumption = new mainscript.fluidcontainer();
    public AnimationCurve torqueCurve = new AnimationCurve();
    public AudioSource SStart, SStop, SAlap, SMotor;
}
