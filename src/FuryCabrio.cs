/*
 * Turns some instances of one car model and its two front doors into a convertible variant, by
 * swapping meshes and hiding child objects. dbLoad loads replacement prefabs from an asset bundle
 * into static fields once. It then attaches CabrioVariant, CabrioLeftDoor and CabrioRightDoor to
 * the item database templates for the car and both doors, and OnLoad also attaches them to items
 * already in the save registry. Each component's Start seeds a random generator from its item's
 * save id and the world seed; on an outcome of 1 it copies prefab meshes into fixed child indices
 * and disables others. The static prefabs must be loaded before any of these Start methods run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TLDLoader;

namespace FuryCabrio
{
    public class FuryCabrio : Mod
    {
        public override string ID => "EldenexFuryCabrio";
        public override string Name => "Plymouth Fury Cabrio";
        public override string Author => "Dalsario and Eldenex";
        public override string Version => "1.0a";
        public override bool UseAssetsFolder => true;
        /// <summary>
        /// These prefabs are filled once by dbLoad and shared by every component instance. They
        /// stay null until dbLoad has run, and every Start on the variant branch dereferences them.
        /// </summary>
        public static GameObject furybodyPrefab;
        public static GameObject furycarpetPrefab;
        public static GameObject furyOuterWindowPrefab;
        public static GameObject furyInnerWindowPrefab;
        public static GameObject chromefront;
        public static GameObject CabriRubber;
        public static GameObject doorleft;
        public static GameObject doorright;
        public static GameObject testobj;

        /// <summary>
        /// dbLoad runs first so that the prefab fields and the template components exist before any
        /// item is patched. When mainscript.M.load is false, every registered save item is also
        /// matched by id against the car and door templates, so existing items get the same
        /// component that later clones inherit.
        /// </summary>
        public override void OnLoad()
        {
            dbLoad();
            if (!mainscript.M.load)
            {
                // Null entries fail every check and are skipped. The GetComponent null test stops
                // an item that already has the component, or a second OnLoad, from adding a
                // duplicate.
                foreach (KeyValuePair<int, tosaveitemscript> entry in savedatascript.d.toSaveStuff)
                {
                    // Matching is by tosaveitemscript.id alone, so every item sharing the car
                    // template's id receives CabrioVariant, whatever its current state.
                    if (entry.Value != null && entry.Value.id == itemdatabase.d.gcar07full.GetComponent<tosaveitemscript>().id && entry.Value.gameObject.GetComponent<CabrioVariant>() == null)
                    {
                        entry.Value.gameObject.AddComponent<CabrioVariant>();
                    }
                    if (entry.Value != null && entry.Value.id == itemdatabase.d.gcar07FLDoor.GetComponent<tosaveitemscript>().id && entry.Value.gameObject.GetComponent<CabrioLeftDoor>() == null)
                    {
                        entry.Value.gameObject.AddComponent<CabrioLeftDoor>();
                    }
                    if (entry.Value != null && entry.Value.id == itemdatabase.d.gcar07FRDoor.GetComponent<tosaveitemscript>().id && entry.Value.gameObject.GetComponent<CabrioRightDoor>() == null)
                    {
                        entry.Value.gameObject.AddComponent<CabrioRightDoor>();
                    }
                }
            }
        }

        // Runs every OnGUI() while ingame.
        public override void OnGUI()
        {
        }

        // Runs once per frame.
        public override void Update()
        {
        }

        // Calls after LoadScene() is completed.
        public override void OnMenuLoad()
        {
        }

        // Toggles running on LoadScene().
        public override bool LoadInMenu => false;




        // Load prefabs from DB.
        public override void dbLoad()
        {
            // The body prefab field doubles as the loaded flag. Once it is set, later calls skip
            // the bundle and go straight to the template checks, so dbLoad can be called again, as
            // OnLoad does.
            if (furybodyPrefab == null) // Init bundle if not already.
            {
                // LoadAsset looks up each asset by name and returns null for a missing one. That
                // null only surfaces later, when a Start on the variant branch reads the field.
                AssetBundle ab = LoadAssets.LoadBundle(this, "assets");
                furybodyPrefab = ab.LoadAsset<GameObject>("Body.prefab");
                furycarpetPrefab = ab.LoadAsset<GameObject>("Carpet.prefab");
                furyOuterWindowPrefab = ab.LoadAsset<GameObject>("CabrioWindowOuter.prefab");
                furyInnerWindowPrefab = ab.LoadAsset<GameObject>("CabrioWindowInner.prefab");
                chromefront = ab.LoadAsset<GameObject>("ChromeFront.prefab");
                CabriRubber = ab.LoadAsset<GameObject>("CabriRubber.prefab");
                doorleft = ab.LoadAsset<GameObject>("cabri_doorleft.prefab");
                doorright = ab.LoadAsset<GameObject>("cabri_doorright.prefab");
                // Unload(false) frees the bundle itself but keeps the prefabs already loaded from
                // it, so the static fields stay usable afterwards.
                ab.Unload(false);
            }
            // Components added to the database templates are copied onto objects cloned from them
            // later. The null checks stop a repeated dbLoad from adding a second copy.
            if (itemdatabase.d.gcar07full.GetComponent<CabrioVariant>() == null)
            {
                itemdatabase.d.gcar07full.AddComponent<CabrioVariant>();
            }
            if (itemdatabase.d.gcar07FLDoor.GetComponent<CabrioLeftDoor>() == null)
            {
                itemdatabase.d.gcar07FLDoor.AddComponent<CabrioLeftDoor>();
            }
            if (itemdatabase.d.gcar07FRDoor.GetComponent<CabrioRightDoor>() == null)
            {
                itemdatabase.d.gcar07FRDoor.AddComponent<CabrioRightDoor>();
            }
        }

        // Toggles running on LoadDB().
        public override bool LoadInDB => true;

        /// <summary>
        /// DisallowMultipleComponent makes Unity refuse a second CabrioVariant on the same
        /// GameObject, backing up the null checks made before each AddComponent.
        /// </summary>
        [DisallowMultipleComponent]
        public class CabrioVariant : MonoBehaviour
        {
            /// <summary>
            /// The arrays are filled only on the variant branch of Start and stay null otherwise.
            /// </summary>
            public MeshFilter[] filterBodyMesh;
            public MeshFilter[] filterBodyMeshNew;
            public MeshFilter[] filterCarpetMeshNew;
            public MeshFilter[] filterWindowOuterMeshNew;
            public MeshFilter[] filterWindowInnerMeshNew;
            public MeshFilter[] filterChromeFront;
            public MeshFilter[] filterCabriRubber;
            public MeshFilter[] filterCabriDoorLeft;
            public MeshFilter[] filterCabriDoorRight;

            public void Start()
            {
                // Without a tosaveitemscript there is no save id to seed from, so the object keeps
                // its stock look.
                if (gameObject.TryGetComponent(out tosaveitemscript item))
                { // Adding prefab stuff.

                    // The seed is idInSave times the world seed, or idInSave squared when the
                    // world seed is 0, so the same item in the same world always gets the same
                    // outcome across loads. Example: idInSave 7 gives seed 700 with world seed
                    // 100, and seed 49 with world seed 0. The product is plain int multiplication,
                    // so large values can wrap around.
                    System.Random r = new System.Random(item.idInSave * (mainscript.M.seed != 0 ? mainscript.M.seed : item.idInSave));
                  
                    // Next(0, 2) excludes its upper bound, so the result is 0 or 1 and only 1
                    // applies the convertible, which gives roughly half of the cars. Door
                    // components draw from their own idInSave, so a door's outcome is decided
                    // independently of the car it sits on.
                    int varianting = r.Next(0, 2);

                    // Every mesh swap below is relative to the root's child at index 36. GetChild
                    // throws if the hierarchy has fewer children, so the car template's layout
                    // must match these fixed indices.
                    Transform bodyNode = transform.GetChild(36);

                    
                    if (varianting == 1)
                    {                    
                        filterBodyMesh = bodyNode.GetComponentsInChildren<MeshFilter>();
                        filterBodyMesh = Array.FindAll(filterBodyMesh, partToCheck => partToCheck.mesh.name.Contains("ody"));
                        // Replacement filters come from the prefab, narrowed to meshes whose name
                        // contains "efault". Only element 0 is used afterwards, so each prefab
                        // needs at least one such mesh or the indexing below throws.
                        filterBodyMeshNew = furybodyPrefab.GetComponentsInChildren<MeshFilter>();
                        filterBodyMeshNew = Array.FindAll(filterBodyMeshNew, partToCheck => partToCheck.mesh.name.Contains("efault"));

                        filterCarpetMeshNew = furycarpetPrefab.GetComponentsInChildren<MeshFilter>();
                        filterCarpetMeshNew = Array.FindAll(filterCarpetMeshNew, partToCheck => partToCheck.mesh.name.Contains("efault"));

                        filterWindowOuterMeshNew = furyOuterWindowPrefab.GetComponentsInChildren<MeshFilter>();
                        filterWindowOuterMeshNew = Array.FindAll(filterWindowOuterMeshNew, partToCheck => partToCheck.mesh.name.Contains("efault"));

                        filterWindowInnerMeshNew = furyInnerWindowPrefab.GetComponentsInChildren<MeshFilter>();
                        filterWindowInnerMeshNew = Array.FindAll(filterWindowInnerMeshNew, partToCheck => partToCheck.mesh.name.Contains("efault"));

                        filterChromeFront = chromefront.GetComponentsInChildren<MeshFilter>();
                        filterChromeFront = Array.FindAll(filterChromeFront, partToCheck => partToCheck.mesh.name.Contains("efault"));

                        filterCabriRubber = CabriRubber.GetComponentsInChildren<MeshFilter>();
                        filterCabriRubber = Array.FindAll(filterCabriRubber, partToCheck => partToCheck.mesh.name.Contains("efault"));

                        filterCabriDoorRight = doorright.GetComponentsInChildren<MeshFilter>();
                        filterCabriDoorRight = Array.FindAll(filterCabriDoorRight, partToCheck => partToCheck.mesh.name.Contains("efault"));


                        // sharedMesh is assigned after mesh, so each target filter ends up
                        // referencing the prefab's shared mesh.
                        bodyNode.transform.GetChild(0).GetComponent<MeshFilter>().mesh = filterBodyMeshNew[0].mesh;
                        bodyNode.transform.GetChild(0).GetComponent<MeshFilter>().sharedMesh = filterBodyMeshNew[0].sharedMesh;

                        bodyNode.transform.GetChild(1).GetComponent<MeshFilter>().mesh = filterCarpetMeshNew[0].mesh;
                        bodyNode.transform.GetChild(1).GetComponent<MeshFilter>().sharedMesh = filterCarpetMeshNew[0].sharedMesh;

                        bodyNode.transform.GetChild(2).GetComponent<MeshFilter>().mesh = filterChromeFront[0].mesh;
                        bodyNode.transform.GetChild(2).GetComponent<MeshFilter>().sharedMesh = filterChromeFront[0].sharedMesh;

                        // Child 25 receives the same chrome mesh as child 2, so both objects show
                        // identical geometry.
                        bodyNode.transform.GetChild(25).GetComponent<MeshFilter>().mesh = filterChromeFront[0].mesh;
                        bodyNode.transform.GetChild(25).GetComponent<MeshFilter>().sharedMesh = filterChromeFront[0].sharedMesh;

                        

                        // Children 21 and 22 each get the outer window mesh, and their own first
                        // child gets the inner window mesh, so both follow the same two-level
                        // layout.
                        bodyNode.transform.GetChild(21).GetComponent<MeshFilter>().mesh = filterWindowOuterMeshNew[0].mesh;
                        bodyNode.transform.GetChild(21).GetComponent<MeshFilter>().sharedMesh = filterWindowOuterMeshNew[0].sharedMesh;

                        bodyNode.transform.GetChild(21).transform.GetChild(0).GetComponent<MeshFilter>().mesh = filterWindowInnerMeshNew[0].mesh;
                        bodyNode.transform.GetChild(21).transform.GetChild(0).GetComponent<MeshFilter>().sharedMesh = filterWindowInnerMeshNew[0].sharedMesh;

                        bodyNode.transform.GetChild(14).GetComponent<MeshFilter>().mesh = filterCabriRubber[0].mesh;
                        bodyNode.transform.GetChild(14).GetComponent<MeshFilter>().sharedMesh = filterCabriRubber[0].sharedMesh;



                        bodyNode.transform.GetChild(22).GetComponent<MeshFilter>().mesh = filterWindowOuterMeshNew[0].mesh;
                        bodyNode.transform.GetChild(22).GetComponent<MeshFilter>().sharedMesh = filterWindowOuterMeshNew[0].sharedMesh;

                        bodyNode.transform.GetChild(22).transform.GetChild(0).GetComponent<MeshFilter>().mesh = filterWindowInnerMeshNew[0].mesh;
                        bodyNode.transform.GetChild(22).transform.GetChild(0).GetComponent<MeshFilter>().sharedMesh = filterWindowInnerMeshNew[0].sharedMesh;

                        // Disabled objects are hidden, not destroyed, and nothing here re-enables
                        // them, so they stay hidden for the lifetime of this instance.
                        bodyNode.transform.GetChild(12).gameObject.SetActive(false);
                        bodyNode.transform.GetChild(13).gameObject.SetActive(false);

                        // These indices address children of root children 5, 6 and 4, outside the
                        // node at index 36, so they depend on the whole car layout, not only on
                        // the body node.
                        transform.GetChild(5).GetChild(16).gameObject.SetActive(false);
                        transform.GetChild(5).GetChild(17).gameObject.SetActive(false);

                        transform.GetChild(6).GetChild(7).gameObject.SetActive(false);
                        transform.GetChild(6).GetChild(8).gameObject.SetActive(false);

                        transform.GetChild(4).GetChild(5).gameObject.SetActive(false);
                        transform.GetChild(4).GetChild(6).gameObject.SetActive(false);
                        transform.GetChild(4).GetChild(7).gameObject.SetActive(false);
                        transform.GetChild(4).GetChild(8).gameObject.SetActive(false);
                        transform.GetChild(4).GetChild(9).gameObject.SetActive(false);
                        transform.GetChild(4).GetChild(54).gameObject.SetActive(false);
                        transform.GetChild(4).GetChild(55).gameObject.SetActive(false);
                        transform.GetChild(4).GetChild(74).gameObject.SetActive(false);
                        transform.GetChild(4).GetChild(77).gameObject.SetActive(false);
                        transform.GetChild(4).GetChild(79).gameObject.SetActive(false);
                        transform.GetChild(4).GetChild(94).gameObject.SetActive(false);
                        transform.GetChild(4).GetChild(95).gameObject.SetActive(false);
                        transform.GetChild(4).GetChild(96).gameObject.SetActive(false);
                        transform.GetChild(4).GetChild(97).gameObject.SetActive(false);
                        transform.GetChild(4).GetChild(99).gameObject.SetActive(false);
                    }
                }
            }

        }
        /// <summary>
        /// Applies the same seeded coin flip as the car to a left front door item. On 1, it puts
        /// the first "efault" mesh of the left door prefab onto two children of the door's child 5.
        /// </summary>
        public class CabrioLeftDoor : MonoBehaviour
        {
            public MeshFilter[] filterCabriDoorLeft;

            public void Start()
            {
                if (gameObject.TryGetComponent(out tosaveitemscript item))
                { // Adding prefab stuff.

                    // This is the same formula as the car's, evaluated with this door's own
                    // idInSave, so a given door keeps its look across loads in one world.
                    System.Random r = new System.Random(item.idInSave * (mainscript.M.seed != 0 ? mainscript.M.seed : item.idInSave));

                    int varianting = r.Next(0, 2);

                    if (varianting == 1)
                    {
                        // The prefab is filtered here rather than in dbLoad, so each door that
                        // takes this branch scans the prefab again.
                        filterCabriDoorLeft = doorleft.GetComponentsInChildren<MeshFilter>();
                        filterCabriDoorLeft = Array.FindAll(filterCabriDoorLeft, partToCheck => partToCheck.mesh.name.Contains("efault"));

                        // Children 3 and 11 of child 5 both get the same mesh. A door hierarchy
                        // with fewer children under index 5 throws here.
                        transform.GetChild(5).transform.GetChild(3).GetComponent<MeshFilter>().mesh = filterCabriDoorLeft[0].mesh;
                        transform.GetChild(5).transform.GetChild(3).GetComponent<MeshFilter>().sharedMesh = filterCabriDoorLeft[0].sharedMesh;
                        //Upper part of Bottom Door
                        transform.GetChild(5).transform.GetChild(11).GetComponent<MeshFilter>().mesh = filterCabriDoorLeft[0].mesh;
                        transform.GetChild(5).transform.GetChild(11).GetComponent<MeshFilter>().sharedMesh = filterCabriDoorLeft[0].sharedMesh; // Outer Door
                    }

                }
            }
        }

        /// <summary>
        /// Does the same as CabrioLeftDoor for the right front door, reading the right door prefab
        /// and writing children 0 and 12 of child 5.
        /// </summary>
        public class CabrioRightDoor : MonoBehaviour
        {
            public MeshFilter[] filterCabriDoorRight;

            public void Start()
            {
                if (gameObject.TryGetComponent(out tosaveitemscript item))
                { // Adding prefab stuff.

                    // Right doors use the same seed rule, so a left and a right door with
                    // different save ids can land on different outcomes.
                    System.Random r = new System.Random(item.idInSave * (mainscript.M.seed != 0 ? mainscript.M.seed : item.idInSave));

                    int varianting = r.Next(0, 2);

                    if (varianting == 1)
                    {
                        filterCabriDoorRight = doorright.GetComponentsInChildren<MeshFilter>();
                        filterCabriDoorRight = Array.FindAll(filterCabriDoorRight, partToCheck => partToCheck.mesh.name.Contains("efault"));

                        // Children 0 and 12 of child 5 take the same mesh. These indices differ
                        // from the left door's 3 and 11, so each class is tied to its own door
                        // template's layout.
                        transform.GetChild(5).transform.GetChild(0).GetComponent<MeshFilter>().mesh = filterCabriDoorRight[0].mesh;
                        transform.GetChild(5).transform.GetChild(0).GetComponent<MeshFilter>().sharedMesh = filterCabriDoorRight[0].sharedMesh;
                        //Upper part of Bottom Door
                        transform.GetChild(5).transform.GetChild(12).GetComponent<MeshFilter>().mesh = filterCabriDoorRight[0].mesh;
                        transform.GetChild(5).transform.GetChild(12).GetComponent<MeshFilter>().sharedMesh = filterCabriDoorRight[0].sharedMesh; // Outer Door
                    }

                }
            }
        }
    }
}
