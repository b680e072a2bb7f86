/*
 * Stand-in for the game's own classes that src/Jeep.cs uses (global namespace, as in the game), not
 * the game itself: plain working members only.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class itemdatabase : MonoBehaviour
{
    public enum CarType { kubel, sedan }

    public static itemdatabase d;
    public GameObject gcar04full, gcar04, gcar04engine, gcar04hood, gcar04trunk, gcar03k, gcar08c,
        gcar10Engine, gbus02engine, gbike01engine, gmediumroundheadlight;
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
