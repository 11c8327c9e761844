/*
 * Provinces, cities and districts, each with an id and a name, with children kept in dictionaries
 * keyed by string.
 */
using System.Collections.Generic;

public struct ProvinsData
{
    public int pid;
    public string pname;
    public Dictionary<string, CityData> citys;
}

public struct CityData
{
    public int cid;
    public string cname;
    public Dictionary<string, CityAreaData> cityareas;
}

public struct CityAreaData
{
    public int caid;
    public string caname;
}
