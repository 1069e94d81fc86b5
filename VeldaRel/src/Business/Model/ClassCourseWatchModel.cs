using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace VeldaRel.Business.Model
{
    public class ClassCourseWatchModel
    {
        /// <summary>
        /// 服务器返回的各字段（字段名 → 值）
        /// </summary>
        [JsonExtensionData]
        public IDictionary<string, JToken> Fields { get; set; }
    }
}
