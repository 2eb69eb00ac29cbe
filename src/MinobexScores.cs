/*
 * Data classes for JSON responses. They cover an upload response with a file id, name and download
 * page, a server lookup response, a status-only response, and a version record whose named
 * download links can be printed.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;
using Architecture;
using Architecture.Result;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;

namespace PRIRETRO
{
    /// <summary>
    /// Has no members, so deserializing into it keeps none of the incoming fields.
    /// </summary>
    public class Data1 { }

    public class _4991e6d7521746aeAf3dC9174adae924 { }

    public class UploadInfoData
    {
        public string fileId { get; set; }
        public string fileName { get; set; }
        public string downloadPage { get; set; }
    }

    public class Contents
    {
        public _4991e6d7521746aeAf3dC9174adae924 _4991e6d7521746aeaf3dc9174adae924 { get; set; }
    }

    public class Root2
    {
        public string status { get; set; }
        public Data1 data { get; set; }
    }

    public class PRIRETROJson
    {
        public string version { get; set; }
        public List<Link> downloadLinks { get; set; }

        /// <summary>
        /// Writes one header line with the version and then one line per link, and downloadLinks
        /// must be non-null or ForEach throws. For example, version 1.2 with one link named win
        /// prints "Version: 1.2 links " and then "Name: win , Link: " followed by the link.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine("Version: " + version + " links ");
            downloadLinks.ForEach(e => { sb.AppendLine("Name: " + e.name + " , Link: " + e.link); });
            return sb.ToString();
        }
    }

    /// <summary>
    /// Uses public fields instead of properties, and the Serializable attribute lets Unity's
    /// field-based serializer handle it.
    /// </summary>
    [Serializable]
    public class Link
    {
        public string name;
        public string link;
    }

    public class GOFileUploadResponse
    {
        public string status { get; set; }
        public UploadInfoData data { get; set; }
    }

    public class JSONBlobUploadResponse
    {
        public string status { get; set; }
    }

    public class ServerInfoData
    {
        public string server { get; set; }
    }

    public class ServerResponse
    {
        public string status { get; set; }
        public ServerInfoData data { get; set; }
    }
}
