using System.Linq;
using UnityEngine;
using Xunit;
using static FuryCabrio.FuryCabrio;

// One class, so that the tests, which share the game's static state, run one at a time.
public class FuryCabrioTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own mod object. Static
    /// fields such as the loaded prefabs still carry over between tests.
    /// </summary>
    private readonly FuryCabrio.FuryCabrio mod = new FuryCabrio.FuryCabrio();

    /// <summary>
    /// Runs before every test. It replaces the static singletons, so components that dbLoad
    /// attached to the old templates do not leak into the next test.
    /// </summary>
    public FuryCabrioTests()
    {
        mainscript.M = new mainscript { seed = 100 };
        savedatascript.d = new savedatascript();
        itemdatabase.d = new itemdatabase();
    }

    // Spawns an item from a template and registers it, as the game does.
    private static tosaveitemscript Spawn(GameObject template, int idInSave)
    {
        // Instantiate copies every component and the whole child tree. An item spawned after
        // dbLoad therefore already carries the component added to its template, and one spawned
        // before it does not.
        tosaveitemscript item = GameObject.Instantiate(template).GetComponent<tosaveitemscript>();
        item.idInSave = idInSave;
        savedatascript.d.toSaveStuff[idInSave] = item;
        return item;
    }

    private static string[] Scripts(tosaveitemscript item)
    {
        // Collects the item's MonoBehaviours, then those of its descendants, depth first. The
        // root's tosaveitemscript comes first because it was added first, and the assertions
        // depend on that order.
        return item.GetComponentsInChildren<MonoBehaviour>().Select(script => script.GetType().Name).ToArray();
    }

    private static string[] Placed(tosaveitemscript item)
    {
        // Stock meshes in the database are named "<path> stock", so only meshes taken from the
        // bundle, whose names contain "default", pass this filter. Each entry reads as "36/0=Body
        // default".
        return item.GetComponentsInChildren<MeshFilter>().Where(filter => filter.mesh.name.Contains("default"))
            .Select(filter => filter.gameObject.name + "=" + filter.mesh.name).ToArray();
    }

    private static string[] Hidden(tosaveitemscript item)
    {
        // Lists nodes switched off with SetActive(false), in depth-first order.
        return item.GetComponentsInChildren<Transform>().Where(node => !node.gameObject.activeSelf)
            .Select(node => node.gameObject.name).ToArray();
    }

    [Fact]
    public void LoaderGivesTheModItsAssetsFolderAndCallsDbLoadOutsideTheMenu()
    {
        Assert.Equal("EldenexFuryCabrio", mod.ID);
        Assert.True(mod.UseAssetsFolder);
        Assert.True(mod.LoadInDB);
        Assert.False(mod.LoadInMenu);
    }

    [Fact]
    public void DbLoadLoadsTheBundleOnceAndAttachesEachComponentOnce()
    {
        // The prefab is cleared so that the first dbLoad has to load the bundle. After the second
        // call, Assert.Same checks that the prefab object was not replaced.
        furybodyPrefab = null;
        mod.dbLoad();
        GameObject body = furybodyPrefab;
        mod.dbLoad();

        Assert.Same(body, furybodyPrefab);
        // Single throws unless the prefab holds exactly one MeshFilter, which means exactly one
        // mesh line for that name in the bundle.
        GameObject[] prefabs = { furybodyPrefab, furycarpetPrefab, furyOuterWindowPrefab, furyInnerWindowPrefab, chromefront, CabriRubber, doorleft, doorright };
        Assert.Equal(new[] { "Body default", "Carpet default", "CabrioWindowOuter default", "CabrioWindowInner default", "ChromeFront default", "CabriRubber default", "cabri_doorleft default", "cabri_doorright default" },
            prefabs.Select(prefab => prefab.GetComponentsInChildren<MeshFilter>().Single().mesh.name));
        Assert.Single(itemdatabase.d.gcar07full.GetComponentsInChildren<CabrioVariant>());
        Assert.Single(itemdatabase.d.gcar07FLDoor.GetComponentsInChildren<CabrioLeftDoor>());
        Assert.Single(itemdatabase.d.gcar07FRDoor.GetComponentsInChildren<CabrioRightDoor>());
    }

    [Fact]
    public void OnLoadGivesEachMatchingRegistryItemItsComponentOnce()
    {
        tosaveitemscript car = Spawn(itemdatabase.d.gcar07full, 1);
        tosaveitemscript patched = Spawn(itemdatabase.d.gcar07full, 2);
        patched.gameObject.AddComponent<CabrioVariant>();
        // A null entry in the registry must be skipped and must not throw.
        savedatascript.d.toSaveStuff[3] = null;
        tosaveitemscript left = Spawn(itemdatabase.d.gcar07FLDoor, 4);
        tosaveitemscript right = Spawn(itemdatabase.d.gcar07FRDoor, 5);
        // An item with id 99 matches none of the three templates, so OnLoad must leave it with no
        // mod component.
        tosaveitemscript other = new GameObject("other").AddComponent<tosaveitemscript>();
        other.id = 99;
        savedatascript.d.toSaveStuff[6] = other;

        mod.OnLoad();

        Assert.Equal(new[] { "tosaveitemscript", "CabrioVariant" }, Scripts(car));
        Assert.Equal(new[] { "tosaveitemscript", "CabrioVariant" }, Scripts(patched));
        Assert.Equal(new[] { "tosaveitemscript", "CabrioLeftDoor" }, Scripts(left));
        Assert.Equal(new[] { "tosaveitemscript", "CabrioRightDoor" }, Scripts(right));
        Assert.Equal(new[] { "tosaveitemscript" }, Scripts(other));
    }

    [Fact]
    public void OnLoadLeavesTheRegistryAloneWhileASaveLoads()
    {
        // While a save is loading, OnLoad must not add components to items already in the
        // registry.
        mainscript.M.load = true;
        tosaveitemscript car = Spawn(itemdatabase.d.gcar07full, 1);

        mod.OnLoad();

        Assert.Equal(new[] { "tosaveitemscript" }, Scripts(car));
    }

    [Fact]
    public void CabrioVariantConvertsACarThatDrawsOneAndLeavesTheRestStock()
    {
        // The components go onto the templates, so both spawned cars carry a CabrioVariant. With
        // seed 100, save id 1 converts and id 2 stays stock.
        mod.dbLoad();
        tosaveitemscript cabrio = Spawn(itemdatabase.d.gcar07full, 1);
        tosaveitemscript stock = Spawn(itemdatabase.d.gcar07full, 2);

        cabrio.GetComponent<CabrioVariant>().Start();
        stock.GetComponent<CabrioVariant>().Start();
        // Past the save id check, Start would throw on this childless object.
        new GameObject("no save id").AddComponent<CabrioVariant>().Start();

        Assert.Equal(new[] { "36/0=Body default", "36/1=Carpet default", "36/2=ChromeFront default", "36/14=CabriRubber default", "36/21=CabrioWindowOuter default", "36/21/0=CabrioWindowInner default", "36/22=CabrioWindowOuter default", "36/22/0=CabrioWindowInner default", "36/25=ChromeFront default" },
            Placed(cabrio));
        // These are the car's own nodes that the conversion switches off, under children 4, 5, 6
        // and 36.
        Assert.Equal(new[] { "4/5", "4/6", "4/7", "4/8", "4/9", "4/54", "4/55", "4/74", "4/77", "4/79", "4/94", "4/95", "4/96", "4/97", "4/99", "5/16", "5/17", "6/7", "6/8", "36/12", "36/13" },
            Hidden(cabrio));
        Assert.Empty(Placed(stock));
        Assert.Empty(Hidden(stock));
    }

    [Fact]
    public void CabrioLeftDoorPutsTheLeftDoorMeshOnChildrenThreeAndElevenOfChildFive()
    {
        mod.dbLoad();
        tosaveitemscript cabrio = Spawn(itemdatabase.d.gcar07FLDoor, 1);
        tosaveitemscript stock = Spawn(itemdatabase.d.gcar07FLDoor, 2);

        cabrio.GetComponent<CabrioLeftDoor>().Start();
        stock.GetComponent<CabrioLeftDoor>().Start();

        Assert.Equal(new[] { "5/3=cabri_doorleft default", "5/11=cabri_doorleft default" }, Placed(cabrio));
        Assert.Empty(Placed(stock));
    }

    [Fact]
    public void CabrioRightDoorPutsTheRightDoorMeshOnChildrenZeroAndTwelveOfChildFive()
    {
        mod.dbLoad();
        tosaveitemscript cabrio = Spawn(itemdatabase.d.gcar07FRDoor, 1);
        tosaveitemscript stock = Spawn(itemdatabase.d.gcar07FRDoor, 2);

        cabrio.GetComponent<CabrioRightDoor>().Start();
        stock.GetComponent<CabrioRightDoor>().Start();

        Assert.Equal(new[] { "5/0=cabri_doorright default", "5/12=cabri_doorright default" }, Placed(cabrio));
        Assert.Empty(Placed(stock));
    }

    [Fact]
    public void WorldSeedZeroDrawsFromIdInSaveSquared()
    {
        // With seed 0 the result flips: save id 1 stays stock and id 2 converts, the reverse of
        // the door tests run with seed 100.
        mainscript.M.seed = 0;
        mod.dbLoad();
        tosaveitemscript stock = Spawn(itemdatabase.d.gcar07FLDoor, 1);
        tosaveitemscript cabrio = Spawn(itemdatabase.d.gcar07FLDoor, 2);

        stock.GetComponent<CabrioLeftDoor>().Start();
        cabrio.GetComponent<CabrioLeftDoor>().Start();

        Assert.Empty(Placed(stock));
        Assert.NotEmpty(Placed(cabrio));
    }
}
