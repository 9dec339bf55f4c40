/*
 * Stand-in for the game the mod runs in: its main script, the save registry and the item
 * database. The database holds the car and its two front door templates, each with a
 * tosaveitemscript of its own id, every node holding a MeshFilter with a named mesh, and a child
 * layout that reaches every index the mod touches.
 */
using System.Collections.Generic;
using UnityEngine;

public class mainscript
{
    public static mainscript M;

    // True while a saved game is being loaded.
    public bool load;
    public int seed;
}

public class savedatascript
{
    public static savedatascript d;

    public Dictionary<int, tosaveitemscript> toSaveStuff = new Dictionary<int, tosaveitemscript>();
}

public class tosaveitemscript : MonoBehaviour
{
    // The item kind, shared with the template it was spawned from.
    public int id;
    public int idInSave;
}

public class itemdatabase
{
    public static itemdatabase d;

    public GameObject gcar07full;
    public GameObject gcar07FLDoor;
    public GameObject gcar07FRDoor;

    public itemdatabase()
    {
        gcar07full = Item("gcar07full", 1, 37);
        Grow(gcar07full.transform.GetChild(4), "4/", 100);
        Grow(gcar07full.transform.GetChild(5), "5/", 18);
        Grow(gcar07full.transform.GetChild(6), "6/", 9);
        Grow(gcar07full.transform.GetChild(36), "36/", 26);
        Grow(gcar07full.transform.GetChild(36).GetChild(21), "36/21/", 1);
        Grow(gcar07full.transform.GetChild(36).GetChild(22), "36/22/", 1);

        gcar07FLDoor = Item("gcar07FLDoor", 2, 6);
        Grow(gcar07FLDoor.transform.GetChild(5), "5/", 12);

        gcar07FRDoor = Item("gcar07FRDoor", 3, 6);
        Grow(gcar07FRDoor.transform.GetChild(5), "5/", 13);
    }

    private static GameObject Item(string name, int id, int children)
    {
        GameObject item = new GameObject(name);
        item.AddComponent<tosaveitemscript>().id = id;
        Grow(item.transform, "", children);
        return item;
    }

    // Hangs count children under parent, each named by its path from the item's root.
    private static void Grow(Transform parent, string path, int count)
    {
        for (int i = 0; i < count; i++)
        {
            GameObject node = new GameObject(path + i);
            node.AddComponent<MeshFilter>().mesh = new Mesh { name = path + i + " stock" };
            node.transform.SetParent(parent);
        }
    }
}
