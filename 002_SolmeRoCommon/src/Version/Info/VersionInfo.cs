/*
 * Data shapes for the version check: InfoObj is the posted request, and its lowercase names become
 * the JSON keys; VersionInfo is one entry of the reply.
 */
using System;

namespace SolmeRo.Common.Version.Info;


public class InfoObj
{
    public string id { get; set; }
    public string version { get; set; }
    public string lid { get; set; }
    public string name { get; set; }

}

public class VersionInfo
{
    public string Name { get; set; }
    public string Version { get; set; }
    public DateTime Datum { get; set; }
    public string Info { get; set; }
    public string URL { get; set; }
}
