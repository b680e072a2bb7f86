/*
 * Loads a set of .obj meshes and two .wav clips from the mod's assets folder into hidden static
 * templates, then reworks matching cars and their engine, hood and trunk parts. dbLoad fills the
 * templates and adds JeepScript, JeepEngineScript, JeepHoodScript or JeepTrunkScript to the
 * database objects, and OnLoad adds JeepScript to kubel cars already in the scene. Each script
 * waits in Update until the static finishedLoading flag is set, applies its changes once, and then
 * marks itself done. All visuals are built through AttachAsset, which clones a template under a
 * given transform. JeepScript also adds the part scripts to parts already mounted on Car04Full
 * cars.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TLDLoader;
using UnityEngine;
using System.IO;
using UnityEngine.Networking;

namespace Jeep
{
    public class Jeep : Mod
    {
        public override string ID => "Jeep";
        public override string Name => "GAZ 67";
        public override string Author => "ModAuthor";

        public override string Version => "2";

        public override bool UseAssetsFolder => true;

        /// <summary>
        /// Both clips are assigned from request callbacks after loading, so they stay null until
        /// each request finishes. JeepEngineScript only swaps sounds when both are set.
        /// </summary>
        public static AudioClip engineIdle;
        public static AudioClip engineVroom;
        /// <summary>
        /// These flags are shared by every script instance. finishedLoading gates all four Update
        /// methods, and abortLoading stays set once any mesh file is missing.
        /// </summary>
        static bool finishedLoading = false;
        static bool abortLoading = false;
        /// <summary>
        /// Must run before any script's Update can do work. A missing .obj returns early with
        /// finishedLoading still false, so no car or part is ever changed.
        /// </summary>
        void LoadCustomAssets()
        {
            // Cleared first so scripts already in the scene wait while the templates are being
            // rebuilt.
            finishedLoading = false;

            //	Cleanup
            foreach (var key in JeepAssets.Keys)
            {
                // Templates from an earlier run are destroyed and the dictionary emptied, because
                // Dictionary.Add below throws on a key that is already present.
                if (JeepAssets[key] != null) {GameObject.Destroy(JeepAssets[key]);}
            }
            JeepAssets.Clear();

            //	Assets
            foreach (var key in new List<string>()
            {
                "Body_Paint",
                "Body_Hood",
                "Body_HoodAlt",
                "Chassis",
                "Chassis_SteeringWheel",
                "Chassis_SteeringWheel_Grip",
                "Seats",
                "Seats_Trim",
                "Engine_Metal",
                "Engine_Wires",
                "Engine_Fan",
                "Windshield_Interact",
                "Windshield_Frame",
                "Windshield_Glass",
                "Canvas",
                "Canvas_Holders",
                "Canvas_Window",
                "Canvas_Glass"
            })
            {
                var file = key + ".obj";
                // The pattern is the exact file name, for example "Seats.obj". Only the top of the
                // assets folder is searched, and the first match is used.
                var paths = Directory.GetFiles(ModLoader.GetModAssetsFolder(this), file);
                if (paths.Length > 0)
                {
                    JeepAssets.Add(key,
                        LoadAssets.LoadObj(this, paths.First(), key + "GameObject"));
                }
                else
                {
                    // One missing mesh stops the whole load, including the audio requests below.
                    abortLoading = true;
                    return;
                }
            }

            //	Audio
            try
            {
                // The web request reads a local file path. The callback keeps the default clip
                // when the result is ConnectionError, and disposes the request either way.
                var idleRequest = UnityWebRequestMultimedia.GetAudioClip(Path.Combine(ModLoader.GetModAssetsFolder(this), "idle.wav"), AudioType.WAV);
                var idleOperation = idleRequest.SendWebRequest();
                idleOperation.completed += (operation) =>{
                    if (idleOperation.webRequest.result == UnityWebRequest.Result.ConnectionError){idleRequest.Dispose(); return;}
                    engineIdle = DownloadHandlerAudioClip.GetContent(idleRequest);
                    idleRequest.Dispose();
                };

                var vroomRequest = UnityWebRequestMultimedia.GetAudioClip(Path.Combine(ModLoader.GetModAssetsFolder(this), "vroom.wav"), AudioType.WAV);
                var vroomOperation = vroomRequest.SendWebRequest();
                vroomOperation.completed += (operation) =>{
                    if (vroomOperation.webRequest.result == UnityWebRequest.Result.ConnectionError){vroomRequest.Dispose(); return;}
                    engineVroom = DownloadHandlerAudioClip.GetContent(vroomRequest);
                    vroomRequest.Dispose();
                };
            }
            catch {}

            // Re-scans the templates until none is null. Every entry was added synchronously
            // above, so this only spins while a LoadObj result is still null.
            while (!finishedLoading)
            {
                finishedLoading = true;
                foreach (var key in JeepAssets.Keys)
                {
                    if (JeepAssets[key] == null)
                    {
                        finishedLoading = false;
                        break;
                    }
                }
            }

            //	Disable
            foreach (var key in JeepAssets.Keys)
            {
                // Templates stay inactive so only the clones made by AttachAsset show up.
                // AttachAsset activates each clone.
                JeepAssets[key].SetActive(false);
            }
        }
        /// <summary>
        /// Keyed by the asset name from the list above; each value is an inactive template
        /// GameObject.
        /// </summary>
        static Dictionary<string, GameObject> JeepAssets = new Dictionary<string, GameObject>();
        /// <summary>
        /// Returns the active clone, or null when anything throws, for example a
        /// KeyNotFoundException for an unknown name or a missing MeshRenderer. Passing a condition
        /// script registers the clone's renderer with it; passing mat replaces the clone's material
        /// and copies that material's colour.
        /// </summary>
        static GameObject AttachAsset(Transform parent, string name, partconditionscript condition = null, Material mat = null)
        {
            try
            {
                var clone = GameObject.Instantiate(JeepAssets[name]);
                clone.SetActive(true);
                // A false worldPositionStays keeps the template's local position and rotation
                // relative to the new parent, not its world placement.
                clone.transform.SetParent(parent, false);
                // The negative X scale mirrors every attached mesh across the parent's local X
                // axis.
                clone.transform.localScale = new Vector3(-1, 1, 1);

                if (condition != null)
                {
                    condition.renderers.Add(clone.GetComponent<MeshRenderer>());
                    // Refresh runs right after the renderer is added, so the clone takes on the
                    // current condition look immediately.
                    condition.Refresh();
                }
                if (mat != null)
                {
                    clone.GetComponent<MeshRenderer>().material = mat;
                    clone.GetComponent<MeshRenderer>().material.color = mat.color;
                }
                return clone;
            }
            catch {}
            return null;
        }
        public override bool LoadInDB => true;
        /// <summary>
        /// Templates are loaded before any script is added. The scripts on these objects then wait
        /// for finishedLoading.
        /// </summary>
        public override void dbLoad()
        {
            LoadCustomAssets();
            itemdatabase.d.gcar04full.AddComponent<JeepScript>();
            itemdatabase.d.gcar04.AddComponent<JeepScript>();
            itemdatabase.d.gcar04engine.AddComponent<JeepEngineScript>();
            itemdatabase.d.gcar04hood.AddComponent<JeepHoodScript>();
            itemdatabase.d.gcar04trunk.AddComponent<JeepTrunkScript>();
        }
        public override void OnLoad()
        {
            base.OnLoad();
            // When mainscript.M.load is set, existing cars are left alone. Otherwise every
            // non-null car of type kubel gets JeepScript.
            if (mainscript.M.load) { return; }
            foreach (var car in mainscript.M.Cars)
            {
                if (car != null)
                {
                    if (car.carType == itemdatabase.CarType.kubel) { car.gameObject.AddComponent<JeepScript>(); }
                }
            }
        }
        /// <summary>
        /// DisallowMultipleComponent keeps a second JeepScript off the same car, which would
        /// otherwise attach every mesh twice.
        /// </summary>
        [DisallowMultipleComponent]
        public class JeepScript : MonoBehaviour
        {
            /// <summary>
            /// Set at the end of the first Update that gets past the loading checks, whether or not
            /// MakeChanges succeeded, so a failed conversion is never retried.
            /// </summary>
            bool changesMade = false;
            /// <summary>
            /// Set in Update before MakeChanges. It skips the drivetrain and mass changes and the
            /// engine script, and it always adds the canvas.
            /// </summary>
            bool AIcontrolled = false;
            /// <summary>
            /// Copied from the stock windshield before the Kaszni body is hidden. It is reused for
            /// the new windshield glass and the canvas window glass.
            /// </summary>
            Material GlassMaterial;

            Dictionary<string, partconditionscript> ConditionScripts;
            /// <summary>
            /// Every Find here must succeed. A missing child throws a NullReferenceException that
            /// Update catches, which skips the collision and canvas setup as well.
            /// </summary>
            void MakeChanges()
            {
                // Default covers paint, PartConMetals covers chassis and trim, and PartConLeather
                // covers seats and grips. These keys are reused by AddCanvas.
                ConditionScripts = new Dictionary<string, partconditionscript>()
                {
                    {"Default", gameObject.GetComponent<partconditionscript>()},
                    {"PartConMetals", gameObject.transform.Find("PartConMetals").GetComponentInChildren<partconditionscript>()},
                    {"PartConLeather", gameObject.transform.Find("PartConLeather").GetComponentInChildren<partconditionscript>()}
                };

                //	Kill off duplicate visuals
                foreach (var condition in ConditionScripts) {condition.Value.renderers.Clear();}

                //	Paint
                AttachAsset(gameObject.transform, "Body_Paint", ConditionScripts["Default"]);

                //	Metals
                AttachAsset(gameObject.transform, "Chassis", ConditionScripts["PartConMetals"]);

                //	Interior
                AttachAsset(gameObject.transform, "Seats", ConditionScripts["PartConLeather"]);
                // The seat trim is metal, so it follows the metal condition rather than the
                // leather one.
                AttachAsset(gameObject.transform, "Seats_Trim", ConditionScripts["PartConMetals"]);

                //	Glass
                GlassMaterial = gameObject.transform.Find("Kaszni/windhield out").GetComponent<MeshRenderer>().material;
                // Hiding Kaszni hides the stock body meshes that Body_Paint, Chassis and Seats
                // replace.
                gameObject.transform.Find("Kaszni").gameObject.SetActive(false);

                //	Light
                gameObject.transform.Find("CarStuff/InteriorLight").gameObject.SetActive(false);
                gameObject.transform.Find("CarStuff/InteractLight").gameObject.SetActive(false);
                
                //	Other
                if (AIcontrolled == false)
                {
                    // Wheels listed in WHHandBrake are appended to WHDriven, so those wheels are
                    // driven as well.
                    var script = gameObject.GetComponent<carscript>();
                    script.WHDriven.AddRange(script.WHHandBrake);
                    // Overall ratio is gear ratio times differential: first gear gives 6.4 × 2.828
                    // ≈ 18.1 and top gear gives 1.0 × 2.828 ≈ 2.83. Index 0 is negative for
                    // reverse, and index 1 is left unchanged.
                    script.differentialRatio = 2.8282828f;
                    script.gears[0].ratio = -7.82f;
                    script.gears[2].ratio = 6.4f;
                    script.gears[3].ratio = 3.09f;
                    script.gears[4].ratio = 1.69f;
                    script.gears[5].ratio = 1.0f;

                    script.GetComponent<massScript>().SetMass(1320);
                    var com = script.GetComponent<setcenterofmass>();
                    // The centre of mass is copied from the gcar03k object and then moved 0.25
                    // down along world Y. SetCenterOfMass runs last so it applies the adjusted
                    // point.
                    com.T.localPosition = itemdatabase.d.gcar03k.GetComponent<setcenterofmass>().T.localPosition;
                    com.T.Translate(0, -0.25f, 0, Space.World);
                    com.SetCenterOfMass();

                    // Puts 0.03 of oil into the tank's F, which matches the oil-in-fuel setup that
                    // JeepEngineScript gives the two-stroke engine.
                    gameObject.GetComponent<tankscript>().F.ChangeOne(0.03f, mainscript.fluidenum.oil);
                }
                
                //	Turn off slots
                try
                {
                    // Each child of Slots is either kept, moved or hidden. Any exception in here
                    // stops the remaining slots without affecting the rest of MakeChanges.
                    for (var i = 0; i < gameObject.transform.Find("Slots").childCount; ++i)
                    {
                        var child = gameObject.transform.Find("Slots").GetChild(i).gameObject;
                        var slotScript = child.GetComponentInChildren<partslotscript>();

                        // A slot object with no partslotscript is hidden without further checks.
                        if (slotScript == null) {child.SetActive(false); continue;}
                        // Only cars whose name contains "Car04Full" get the part scripts added to
                        // their mounted parts. Other cars rely on the scripts dbLoad put on the
                        // database parts.
                        var gazCar = gameObject.name.Contains("Car04Full");
                        switch (child.name)
                        {
                            case "CoolantSlot":
                                // The coolant slot is kept as is here and is moved and scaled
                                // further down.
                                continue;
                            
                            case "HoodSlot":
                                if (gazCar && slotScript.part != null) {slotScript.part.gameObject.AddComponent<JeepHoodScript>();}
                                continue;
                            
                            case "TrunkSlot":
                                if (gazCar && slotScript.part != null) {slotScript.part.gameObject.AddComponent<JeepTrunkScript>();}
                                continue;

                            case "EngineSlot":
                                // AI cars keep their stock engine.
                                if (!AIcontrolled && gazCar && slotScript.part != null) {slotScript.part.gameObject.AddComponent<JeepEngineScript>();}
                                continue;
                            
                            case "RadioSlot":
                                // The radio slot is moved into the new dashboard, and its rotation
                                // is reset to zero.
                                child.transform.localPosition = new Vector3(0.375f, 0.19f, 0.72f);
                                child.transform.localEulerAngles = Vector3.zero;
                                continue;
                            
                            case "KMHSlot (1)":
                            case "KMHSlot (2)":
                            case "KMHSlot":
                                // Three speedometer slots share the same shift, which is applied
                                // along world axes.
                                child.transform.Translate(new Vector3(-0.316f, 0.05f, 0.01f), Space.World);
                                continue;

                            // Any slot not named above is hidden. On Car04Full cars, its mounted
                            // part is hidden too, along with its attach targets and nested slots.
                            default:
                                //	Disable non required parts
                                try
                                {
                                    if (gazCar && slotScript.part != null)
                                    {
                                        foreach (var targetScript in slotScript.part.gameObject.GetComponentsInChildren<attachTargetscript>())
                                        {
                                            // Attach points lose both their renderer and their
                                            // script, so nothing can be fixed onto the hidden
                                            // part.
                                            foreach (var attachScript in targetScript.attachs) {attachScript.GetComponent<MeshRenderer>().enabled = false; attachScript.enabled = false;}
                                            targetScript.enabled = false;
                                        }
                                        foreach (var slot in slotScript.part.gameObject.GetComponentsInChildren<partslotscript>()) {slot?.part?.gameObject.SetActive(false); slot.gameObject.SetActive(false);}
                                        slotScript.part.gameObject.SetActive(false);
                                    }
                                }
                                catch {}
                                child.SetActive(false);
                                continue;
                        }
                    }
                }
                catch {}

                //	Move stuff around
                gameObject.transform.Find("CarStuff/RL").Translate(new Vector3(0.05f, -0.07f, 0.75f), Space.World);
                gameObject.transform.Find("CarStuff/RR").Translate(new Vector3(0.05f, -0.07f, 0.75f), Space.World);
                gameObject.transform.Find("CarStuff/FL").Translate(new Vector3(0.05f, -0.07f, 0.295f), Space.World);
                gameObject.transform.Find("CarStuff/FR").Translate(new Vector3(0.05f, -0.07f, 0.295f), Space.World);

                gameObject.transform.Find("HandBrakeRot").Translate(new Vector3(0, 0.05f, 0), Space.Self);

                gameObject.transform.Find("Slots/EngineSlot").localPosition = new Vector3(0.02f, -0.23f, 1.33f);
                // Only the muffler mesh is hidden; the muffler object itself stays in the slot.
                gameObject.transform.Find("Slots/EngineSlot/Muffler/muffler").GetComponent<MeshRenderer>().enabled = false;

                var coolingSlot = gameObject.transform.Find("Slots/CoolantSlot");
                coolingSlot.localPosition = new Vector3(-0.04f, -0.07f, 1.73f);
                coolingSlot.localScale = Vector3.one * 0.85f;

                // The hood slot ends at (0, -90, 86.5). The trunk slot uses hoodAngle × 3 on X,
                // giving (10.5, 90, 93.5).
                const float hoodAngle = 3.5f;
                var hoodSlot = gameObject.transform.Find("Slots/HoodSlot");
                hoodSlot.localPosition = new Vector3(0.015f, 0.215f, 1.385f);
                hoodSlot.localEulerAngles = new Vector3(0, -90, 90 - hoodAngle);

                var trunkSlot = gameObject.transform.Find("Slots/TrunkSlot");
                trunkSlot.localPosition = new Vector3(0.025f, 0.19f, 1.385f);
                trunkSlot.localEulerAngles = new Vector3(hoodAngle * 3, 90, 90 + hoodAngle);

                var tankCap = gameObject.transform.Find("CarStuff/TankCap");
                tankCap.localPosition = new Vector3(0f, 0.62f, 1.05f);
                tankCap.localEulerAngles = new Vector3(0, 90, 97);
                // The cap is added to Default after that list was emptied, so it follows the paint
                // condition from here on.
                ConditionScripts["Default"].renderers.Add(tankCap.Find("Cap").GetComponent<MeshRenderer>());

                var spareTire = gameObject.transform.Find("VonoHorog");
                spareTire.localPosition = new Vector3(0f, -0.3f, -1.1f);
                // The spare tire carrier likewise follows the paint condition.
                ConditionScripts["Default"].renderers.Add(spareTire.Find("Cube").GetComponent<MeshRenderer>());

                // Seat colliders are shifted to match the new seat meshes. SetupCollision keeps
                // them because their names contain "Seat".
                gameObject.transform.Find("Colliders/FrontSeat").Translate(new Vector3(-0.08f, 0, 0.1f), Space.World);
                gameObject.transform.Find("Colliders/FrontSeat (1)").Translate(new Vector3(0.08f, 0, 0.1f), Space.World);
                gameObject.transform.Find("Colliders/FrontSeat (2)").Translate(new Vector3(0, 0, 0.2f), Space.World);
                gameObject.transform.Find("Colliders/FrontSeat (3)").Translate(new Vector3(0, 0, 0.2f), Space.World);
                gameObject.transform.Find("Colliders/FrontSeat (4)").Translate(new Vector3(0, 0, 0.2f), Space.World);
                // The gas, brake and clutch pivots move by the same offset, so the pedals keep
                // their spacing.
                gameObject.transform.Find("GasRot").Translate(new Vector3(-0.08f, 0.05f, 0.1f), Space.World);
                gameObject.transform.Find("BrakeRot").Translate(new Vector3(-0.08f, 0.05f, 0.1f), Space.World);
                gameObject.transform.Find("ClutchRot").Translate(new Vector3(-0.08f, 0.05f, 0.1f), Space.World);

                gameObject.transform.Find("CarStuff/interior (1)").gameObject.SetActive(false);
                var interior = gameObject.transform.Find("CarStuff/interior");
                {
                    interior.localPosition = new Vector3(0.03f, 0.33f, 0.55f);
                    interior.localScale = new Vector3(0.89f, 1.35f, 0.7f);
                }

                var steering = gameObject.transform.Find("SteeringWheelRot");
                steering.localPosition = new Vector3(-0.375f, 0.17f, 0.48f);
                steering.localEulerAngles = new Vector3(335, 180, 180);
                // The stock wheel mesh is hidden, and the new rim and grip are parented to the
                // same SteeringWheel transform, so they turn with it.
                steering.Find("SteeringWheel/steering wheel").gameObject.SetActive(false);
                AttachAsset(steering.Find("SteeringWheel"), "Chassis_SteeringWheel", ConditionScripts["PartConMetals"]);
                AttachAsset(steering.Find("SteeringWheel"), "Chassis_SteeringWheel_Grip", ConditionScripts["PartConLeather"]);
                steering.Find("SteeringWheel/RH").localPosition = new Vector3(0.17f, 0, 0);
                steering.Find("SteeringWheel/LH").localPosition = new Vector3(-0.155f, 0, 0);

                //	Windshield
                var windshield = new GameObject();
                windshield.transform.SetParent(gameObject.transform, false);
                windshield.transform.localPosition = new Vector3(0, 0.29f, 0.695f);
                windshield.name = "Windshield";
            
                // A BoxCollider added to an object with a mesh is sized to that mesh's bounds, so
                // only the frame gets a collider.
                AttachAsset(windshield.transform, "Windshield_Frame", ConditionScripts["Default"]).AddComponent<BoxCollider>();
                AttachAsset(windshield.transform, "Windshield_Interact", ConditionScripts["Default"]);
                // The glass takes no condition script, so wear never changes it.
                AttachAsset(windshield.transform, "Windshield_Glass", null, GlassMaterial);

                //	Headlights
                partslotscript AddHeadlight(string name, Vector3 offset)
                {
                    var slotObject = new GameObject{name = name};
                    var transform = slotObject.transform;
                    transform.SetParent(gameObject.transform, false);
                    transform.localPosition = offset;

                    var headlightSlot = slotObject.AddComponent<partslotscript>();
                    headlightSlot.T = transform;
                    headlightSlot.cantUnCraft = true;

                    var headlightScript = GameObject.Instantiate(itemdatabase.d.gmediumroundheadlight).GetComponentInChildren<partscript>();
                    // When p.RB is set, it is stored into a mainscript.RBStore and then destroyed,
                    // so the headlight has no Rigidbody of its own while mounted.
                    if (headlightScript.p.RB != null)
                    {
                        headlightScript.p.RBs = new mainscript.RBStore(headlightScript.p.RB);
                        GameObject.Destroy(headlightScript.p.RB);
                    }
                    // If the part has its own T, T is hung under the slot with the part beneath
                    // it. Otherwise the part's own transform serves as T.
                    if (headlightScript.T != null)
                    {
                        headlightScript.T.parent = headlightSlot.T;
                        headlightScript.transform.parent = headlightScript.T;
                    }
                    else
                    {
                        headlightScript.T = headlightScript.transform;
                        headlightScript.transform.parent = headlightSlot.T;
                    }

                    //	Adjust headlight
                    headlightScript.T.localPosition = Vector3.zero;
                    headlightScript.T.localEulerAngles = headlightScript.localRotationAfterMount;

                    //	Other
                    headlightScript.p.crafted = true;
                    // The slot and the part reference each other, and both Crafted calls run after
                    // the link is set.
                    headlightScript.slot = headlightSlot;
                    headlightSlot.part = headlightScript;
                    headlightScript.Crafted(true);
                    headlightScript.p.Crafted();

                    //	Disable part's collider
                    foreach (var partCollider in headlightScript.p.cols) {partCollider.GetComponent<Collider>().enabled = false;}
                    foreach (var childSlot in headlightScript.p.slots)
                    {
                        if (childSlot != null && childSlot.part != null)
                        {
                            foreach (var partCollider in childSlot.part.p.cols) {partCollider.GetComponent<Collider>().enabled = false;}
                        }
                    }

                    headlightSlot.part.fallOffCategory = mainscript.defFallOffChance.no;
                    return headlightSlot;
                }
                // This replaces the car's existing headlight list with the two new slots.
                gameObject.GetComponent<carscript>().headlights = new List<partslotscript>()
                {
                    AddHeadlight("Headlight R", new Vector3(0.425f, 0.035f, 1.783f)),
                    AddHeadlight("Headlight L", new Vector3(-0.383f, 0.035f, 1.783f))
                };
            }
            /// <summary>
            /// Each entry is [local position, local Euler angles, local scale]. On a unit cube the
            /// scale equals the box size, so {0.24, 0.50, 1.00} makes a 0.24 × 0.5 × 1 m box. Only
            /// the BoxCollider is kept, because the renderer and filter are destroyed.
            /// </summary>
            void SpawnCollisionFromList(List<Vector3[]> collisionData)
            {
                foreach (var box in collisionData)
                {
                    var col = GameObject.CreatePrimitive(PrimitiveType.Cube);
                    col.name = "CustomCol";
                    UnityEngine.Object.Destroy(col.GetComponent<MeshRenderer>());
                    UnityEngine.Object.Destroy(col.GetComponent<MeshFilter>());
                    col.tag = "Metal";
                    // The Colliders child must exist. A false worldPositionStays makes the values
                    // below local to that parent.
                    col.transform.SetParent(gameObject.transform.Find("Colliders"), false);
                    col.transform.localPosition = box[0];
                    col.transform.localEulerAngles = box[1];
                    col.transform.localScale = box[2];
                }
            }
            void SetupCollision()
            {
                var colRoot = gameObject.transform.Find("Colliders");
                for (var i = 0; i < colRoot.childCount; ++i)
                {
                    // Every stock collider is hidden except those whose names contain "Seat".
                    if (!colRoot.GetChild(i).name.Contains("Seat")) {colRoot.GetChild(i).gameObject.SetActive(false);}
                }

                // Mirrored pairs differ only in the sign of X and of the Y rotation. For example,
                // ±0.46 with yaw ±10 gives the two engine-bay walls.
                var collisionData = new List<Vector3[]>
                {
                    //	Interior soundproofing
                    new [] {new Vector3(-0.46f, -0.22f, 1.36f), new Vector3(0, 10, 0), new Vector3(0.24f, 0.50f, 1.00f)},
                    new [] {new Vector3(+0.46f, -0.22f, 1.36f), new Vector3(0, -10, 0), new Vector3(0.24f, 0.50f, 1.00f)},
                    new [] {new Vector3(0.00f, +0.13f, 0.87f), new Vector3(0, 0, 0), new Vector3(1.30f, 0.24f, 0.35f)},
                    new [] {new Vector3(+0.02f, -0.10f, 1.86f), new Vector3(0, 0, 0), new Vector3(0.49f, 0.51f, 0.06f)},
                    new [] {new Vector3(+0.02f, -0.38f, 2.08f), new Vector3(0, 0, 0), new Vector3(1.06f, 0.13f, 0.06f)},
                    new [] {new Vector3(+0.00f, -0.46f, 0.57f), new Vector3(0, 0, 0), new Vector3(1.58f, 0.05f, 1.00f)},
                    new [] {new Vector3(+0.00f, -0.20f, 0.96f), new Vector3(0, 0, 0), new Vector3(1.30f, 0.48f, 0.05f)},
                    new [] {new Vector3(+0.00f, -0.35f, 0.87f), new Vector3(60, 0, 0), new Vector3(1.30f, 0.43f, 0.05f)},
                    new [] {new Vector3(+0.00f, -0.40f, 0.45f), new Vector3(0, 0, 0), new Vector3(0.23f, 0.26f, 1.00f)},
                    new [] {new Vector3(-0.63f, -0.17f, 0.81f), new Vector3(0, 0, 0), new Vector3(0.08f, 0.63f, 0.25f)},
                    new [] {new Vector3(+0.63f, -0.17f, 0.81f), new Vector3(0, 0, 0), new Vector3(0.08f, 0.63f, 0.25f)},
                    new [] {new Vector3(-0.64f, -0.39f, 0.55f), new Vector3(0, 0, 0), new Vector3(0.06f, 0.11f, 0.68f)},
                    new [] {new Vector3(+0.64f, -0.39f, 0.55f), new Vector3(0, 0, 0), new Vector3(0.06f, 0.11f, 0.68f)},
                    new [] {new Vector3(-0.64f, +0.02f, -0.51f), new Vector3(0, 0, 0), new Vector3(0.06f, 0.32f, 0.86f)},
                    new [] {new Vector3(+0.64f, +0.02f, -0.51f), new Vector3(0, 0, 0), new Vector3(0.06f, 0.32f, 0.86f)},
                    new [] {new Vector3(-0.64f, -0.17f, +0.05f), new Vector3(40, 0, 0), new Vector3(0.06f, 0.24f, 0.77f)},
                    new [] {new Vector3(+0.64f, -0.17f, +0.05f), new Vector3(40, 0, 0), new Vector3(0.06f, 0.24f, 0.77f)},
                    new [] {new Vector3(+0.02f, -0.10f, -0.92f), new Vector3(0, 90, 0), new Vector3(0.06f, 0.57f, 1.32f)},
                    new [] {new Vector3(-0.48f, -0.12f, -0.45f), new Vector3(0, 0, 0), new Vector3(0.30f, 0.27f, 0.95f)},
                    new [] {new Vector3(+0.48f, -0.12f, -0.45f), new Vector3(0, 0, 0), new Vector3(0.30f, 0.27f, 0.95f)},
                    new [] {new Vector3(+0.00f, -0.12f, -0.85f), new Vector3(0, 0, 0), new Vector3(0.92f, 0.26f, 0.15f)},
                    new [] {new Vector3(+0.00f, -0.37f, -0.35f), new Vector3(0, 0, 0), new Vector3(1.25f, 0.25f, 1.01f)},
                };
                
                //	Dashboard
                collisionData.Add(new [] {new Vector3(-0.63f, -0.06f, +1.55f), new Vector3(0, 0, 0), new Vector3(0.30f, 0.17f, 0.62f)});
                // The right-hand dashboard box sits at +0.67, not the mirrored -0.63.
                collisionData.Add(new [] {new Vector3(+0.67f, -0.06f, +1.55f), new Vector3(0, 0, 0), new Vector3(0.30f, 0.17f, 0.62f)});
                collisionData.Add(new [] {new Vector3(-0.69f, -0.24f, 1.13f), new Vector3(302, 3, 306), new Vector3(0.06f, 0.20f, 0.52f)});
                collisionData.Add(new [] {new Vector3(+0.73f, -0.25f, 1.14f), new Vector3(307, 2, 44), new Vector3(0.06f, 0.20f, 0.52f)});

                SpawnCollisionFromList(collisionData);
            }
            /// <summary>
            /// Uses ConditionScripts and GlassMaterial, so it must run after MakeChanges has
            /// succeeded.
            /// </summary>
            void AddCanvas()
            {
                var convertibleTop = itemdatabase.d.gcar08c.transform.Find("car08/convertible top").GetComponent<SkinnedMeshRenderer>().material;
                // The copied material is an instance, so setting its colour leaves the gcar08c
                // material unchanged. The colour is about (145, 129, 81) out of 255.
                AttachAsset(gameObject.transform, "Canvas", null, Instantiate(convertibleTop)).GetComponent<MeshRenderer>().material.color = new Color(0.56863f, 0.50588f, 0.31765f);
                AttachAsset(gameObject.transform, "Canvas_Holders", ConditionScripts["Default"]);
                AttachAsset(gameObject.transform, "Canvas_Window", ConditionScripts["PartConLeather"]);
                AttachAsset(gameObject.transform, "Canvas_Glass", null, GlassMaterial);

                // Three panels form the roof and back. Each side then gets one upright and two
                // angled bows, at 49 and 308 degrees.
                var collisionData = new List<Vector3[]>
                {
                    //	Top
                    new [] {new Vector3(0.02f, 0.73f, -0.44f), new Vector3(0, 0, 0), new Vector3(1.30f, 0.05f, 1.00f)},
                    new [] {new Vector3(0.02f, 0.70f, +0.31f), new Vector3(6, 0, 0), new Vector3(1.30f, 0.05f, 0.81f)},
                    new [] {new Vector3(0.02f, 0.43f, -0.92f), new Vector3(90, 0, 0), new Vector3(1.30f, 0.05f, 0.63f)},
                        
                    new [] {new Vector3(-0.61f, 0.28f, -0.47f), new Vector3(0, 0, 0), new Vector3(0.05f, 0.24f, 0.05f)},
                    new [] {new Vector3(-0.61f, 0.54f, -0.28f), new Vector3(49, 0, 0), new Vector3(0.05f, 0.49f, 0.05f)},
                    new [] {new Vector3(-0.61f, 0.54f, -0.68f), new Vector3(308f, 0, 0), new Vector3(0.05f, 0.49f, 0.05f)},
                        
                    new [] {new Vector3(0.61f, 0.28f, -0.47f), new Vector3(0, 0, 0), new Vector3(0.05f, 0.24f, 0.05f)},
                    new [] {new Vector3(0.61f, 0.54f, -0.28f), new Vector3(49, 0, 0), new Vector3(0.05f, 0.49f, 0.05f)},
                    new [] {new Vector3(0.61f, 0.54f, -0.68f), new Vector3(308f, 0, 0), new Vector3(0.05f, 0.49f, 0.05f)},
                };
                SpawnCollisionFromList(collisionData);
            }
            /// <summary>
            /// Runs its body once, on the first frame after assets finish loading. If loading
            /// aborted, it never does anything.
            /// </summary>
            public void Update()
            {
                if (abortLoading || !finishedLoading) {return;}

                if (changesMade) {return;}

                try
                {
                    // Every enabled component is checked. A type name containing "AI_" marks the
                    // car as AI.
                    foreach (var componentMono in gameObject.GetComponents<MonoBehaviour>())
                    {
                        if (componentMono != null)
                        {
                            if (componentMono.enabled)
                            {
                                if (componentMono.GetType().Name.Contains("AI_")) {AIcontrolled = true;}
                                // && binds tighter than ||, so a type is disabled when its name
                                // contains both "1300" and "break" (case-insensitive), or
                                // "RUNDEN_RHD", or "ares" (case-insensitive).
                                if (componentMono.GetType().Name.ToLower().Contains("1300") && componentMono.GetType().Name.ToLower().Contains("break") || componentMono.GetType().Name.Contains("RUNDEN_RHD") || componentMono.GetType().Name.ToLower().Contains("ares")) {componentMono.enabled = false;}
                            }
                        }
                    }
                }
                catch {}

                var success = true;
                // A failure anywhere in MakeChanges skips collision and canvas but still sets
                // changesMade.
                try {MakeChanges();} catch {success = false;}
                if (success)
                {
                    SetupCollision();
                    if (AIcontrolled) {AddCanvas();}
                    else
                    {
                        var saveScript = GetComponent<tosaveitemscript>();
                        // Seeding with idInSave gives the same saved car the same roll every
                        // session. Next(0, 100) yields 0–99, and values 0–39 add the canvas, which
                        // is 40 of 100 outcomes. A car without tosaveitemscript never gets one.
                        if (saveScript != null) {if (new System.Random(saveScript.idInSave).Next(0, 100) < 40) {AddCanvas();}}
                    }
                }
                changesMade = true;
            }
        }
        
        [DisallowMultipleComponent]
        public class JeepEngineScript : MonoBehaviour
        {
            bool changesMade = false;

            public void Update()
            {
                // Unlike JeepScript, this does not check abortLoading. After an abort
                // finishedLoading stays false, so it waits forever.
                if (!finishedLoading || changesMade) {return;}

                for (var i = 0; i < gameObject.transform.Find("Move").childCount; ++i)
                {
                    var child = gameObject.transform.Find("Move").GetChild(i).gameObject;
                    var childName = child.name.ToLower();
                    // Name tests are case-insensitive substrings, so any child named with "engine"
                    // or "tank" is hidden. A fan child keeps its own transform but hides its first
                    // child.
                    if (childName.Contains("engine") || childName.Contains("tank")) {child.SetActive(false);}
                    if (childName.Contains("fan")) {child.transform.GetChild(0).gameObject.SetActive(false); child.transform.localPosition = new Vector3(0,0.14f,0.2f);}
                }
        
                // Materials are borrowed from two meshes on the gcar10Engine object and shared,
                // not copied.
                var engineMetalMat = itemdatabase.d.gcar10Engine.transform.Find("TMove/Cylinder.008").GetComponentInChildren<MeshRenderer>().material;
                var engineWireMat = itemdatabase.d.gcar10Engine.transform.Find("TMove/Cylinder.024").GetComponentInChildren<MeshRenderer>().material;
                var engineMove = gameObject.transform.Find("Move");
                AttachAsset(engineMove, "Engine_Metal", null, engineMetalMat);
                AttachAsset(engineMove, "Engine_Wires", null, engineWireMat);
                AttachAsset(engineMove.Find("Fan"), "Engine_Fan", null, engineWireMat);
            
                // The second collider is hidden, and the remaining box is resized to the new
                // engine mesh.
                gameObject.transform.Find("Collider/Collider (1)").gameObject.SetActive(false);
                var col = gameObject.transform.Find("Collider").GetComponent<BoxCollider>();
                col.transform.localPosition = new Vector3(0, 0.14f, 0);
                col.transform.localScale = new Vector3(0.7f, 1.5f, 0.9f);

                //	Engine
                try
                {
                    var engineScript = gameObject.GetComponent<enginescript>();
                    if (engineScript != null)
                    {
                        // The oil tolerance range is 0.02 to 0.3.
                        engineScript.twostroke = true;
                        engineScript.oilTolerationMin = 0.02f;
                        engineScript.oilTolerationMax = 0.3f;
                        // The fuel container is replaced with one of capacity 28 holding 13 benzin
                        // and 0.777 oil, a ratio of about 16.7 to 1.
                        engineScript.FuelConsumption = new mainscript.fluidcontainer {maxC = 28};
                        engineScript.FuelConsumption.ChangeOne(13, mainscript.fluidenum.benzin);
                        engineScript.FuelConsumption.ChangeOne(0.777f, mainscript.fluidenum.oil);

                        engineScript.torqueCurve = new AnimationCurve();
                        var curve = itemdatabase.d.gbus02engine.GetComponent<enginescript>().torqueCurve;
                        // Keyframe is a struct, so each key is a copy and the bus curve is not
                        // changed. A bus key at time 2000 with value 400 becomes time 3200 with
                        // value 100.
                        for (var i = 0; i < curve.length; ++i)
                        {
                            var key = curve[i];
                            key.time *= 1.6f;
                            key.value *= 0.25f;
                            engineScript.torqueCurve.AddKey(key);
                        }
                        // maxRpm is the stretched curve's last key time. An empty curve makes this
                        // index -1, and the catch below swallows the resulting exception.
                        engineScript.maxRpm = engineScript.torqueCurve.keys[engineScript.torqueCurve.length - 1].time;
                        // The start sound comes from the bus engine and the stop sound from the
                        // bike engine.
                        engineScript.SStart = itemdatabase.d.gbus02engine.GetComponent<enginescript>().SStart;
                        engineScript.SStop = itemdatabase.d.gbike01engine.GetComponent<enginescript>().SStop;

                        //	Sounds
                        if (engineIdle != null && engineVroom != null)
                        {
                            engineScript.SAlap.clip = engineIdle;
                            engineScript.SMotor.clip = engineVroom;
                        }
                    }
                }
                catch {}

                // Set even when the engine block threw, so the visual changes above are never
                // repeated.
                changesMade = true;
            }
        }
        
        [DisallowMultipleComponent]
        public class JeepHoodScript : MonoBehaviour
        {
            bool changesMade = false;

            public void Update()
            {
                if (!finishedLoading || changesMade) {return;}
                
                // GetComponentInChildren returns only the first MeshRenderer found, checking the
                // object itself first, so just that one stock mesh is hidden.
                gameObject.GetComponentInChildren<MeshRenderer>().enabled = false;
                // Registering with the part's own condition script lets the new hood follow that
                // part's wear.
                AttachAsset(gameObject.transform.Find("HoodRot/Hood"), "Body_Hood", gameObject.GetComponent<partconditionscript>());
                // Two of the three hood colliders are hidden, and the remaining box is fitted to
                // the new hood.
                gameObject.transform.Find("HoodRot/Hood/Collider/Collider (1)").gameObject.SetActive(false);
                gameObject.transform.Find("HoodRot/Hood/Collider/Collider (2)").gameObject.SetActive(false);
                var coll = gameObject.transform.Find("HoodRot/Hood/Collider").GetComponent<BoxCollider>();
                {
                    coll.transform.localPosition = new Vector3(-0.05f, -0.03f, 0.23f);
                    coll.transform.localEulerAngles = new Vector3(0, 342, 0);
                    coll.transform.localScale = new Vector3(1, 0.6f, 0.5f);
                }

                changesMade = true;
            }
        }
        
        [DisallowMultipleComponent]
        public class JeepTrunkScript : MonoBehaviour
        {
            bool changesMade = false;

            public void Update()
            {
                if (!finishedLoading || changesMade) {return;}

                // Unlike the hood, every stock renderer on the trunk part is hidden.
                foreach (var meshRend in gameObject.GetComponentsInChildren<MeshRenderer>()) {meshRend.enabled = false;}

                AttachAsset(gameObject.transform.Find("TrunkRot/Trunk"), "Body_HoodAlt", gameObject.GetComponent<partconditionscript>());
                // As with the car body, this condition script's renderer list is emptied.
                gameObject.transform.Find("DartConDarkMetal").GetComponent<partconditionscript>().renderers.Clear();
                var coll = gameObject.transform.Find("TrunkRot/Trunk/Collider").GetComponent<BoxCollider>();
                {
                    // The remaining trunk collider is rotated and resized to match Body_HoodAlt.
                    coll.transform.localPosition = new Vector3(-0.06f, 0.03f, 0.19f);
                    coll.transform.localEulerAngles = new Vector3(1, 164, 90);
                    coll.transform.localScale = new Vector3(0.6f, 0.75f, 0.61f);
                }

                changesMade = true;
            }
        }
    }
}
