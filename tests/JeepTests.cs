using UnityEngine;
using Xunit;

public class JeepTests
{
    [Fact]
    public void DbLoadGivesTheDatabaseCarsAndPartsTheirScripts()
    {
        itemdatabase.d = new GameObject().AddComponent<itemdatabase>();
        itemdatabase.d.gcar04full = new GameObject();
        itemdatabase.d.gcar04 = new GameObject();
        itemdatabase.d.gcar04engine = new GameObject();
        itemdatabase.d.gcar04hood = new GameObject();
        itemdatabase.d.gcar04trunk = new GameObject();

        new Jeep.Jeep().dbLoad();

        Assert.NotNull(itemdatabase.d.gcar04full.GetComponent<Jeep.Jeep.JeepScript>());
        Assert.NotNull(itemdatabase.d.gcar04.GetComponent<Jeep.Jeep.JeepScript>());
        Assert.NotNull(itemdatabase.d.gcar04engine.GetComponent<Jeep.Jeep.JeepEngineScript>());
        Assert.NotNull(itemdatabase.d.gcar04hood.GetComponent<Jeep.Jeep.JeepHoodScript>());
        Assert.NotNull(itemdatabase.d.gcar04trunk.GetComponent<Jeep.Jeep.JeepTrunkScript>());
    }
}
