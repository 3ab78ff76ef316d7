// Stand-in for the maker's utility library (the util namespace WhatsAppDataViewModel imports):
// JSON file to object, handed on to Newtonsoft.Json.
using System;
using System.IO;
using Newtonsoft.Json;

namespace Tenorshare.Util
{
    public static class ObjSerializer
    {
        public static object JsonToObject(string filePath, Type type)
        {
            return JsonConvert.DeserializeObject(File.ReadAllText(filePath), type);
        }
    }
}
