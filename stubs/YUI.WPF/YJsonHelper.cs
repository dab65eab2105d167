// Stand-in for YUI.WPF's YJsonHelper (a WPF UI library no registry here serves), handing on to
// Newtonsoft.Json.
using System.Collections.Generic;
using Newtonsoft.Json;

namespace YUI.WPF.YUtil
{
    public static class YJsonHelper
    {
        /// <summary>
        /// The items of a JSON array as a list of T, dates read in the given format.
        /// </summary>
        public static List<T> DeserializeToList<T>(string json, string dateTimeFormat)
        {
            var settings = new JsonSerializerSettings { DateFormatString = dateTimeFormat };
            return JsonConvert.DeserializeObject<List<T>>(json, settings);
        }
    }
}
