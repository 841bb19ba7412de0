// Stand-in: an in-memory replacement of the calling program's local resource store, which the
// program hands in as ILocalResourceAccessor. Tables live only as long as this object.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BrivaVo.Common.Interface;

namespace Stubs
{
    /// <summary>
    /// メモリ上のリソースアクセサ（テーブル名→行（列名→値）のリスト）
    /// </summary>
    public class MemoryResourceAccessor : ILocalResourceAccessor
    {
        private readonly Dictionary<string, List<Dictionary<string, object?>>> _tables = new Dictionary<string, List<Dictionary<string, object?>>>();

        public Task<bool> Initialize(string title, ResourceList primaryResourceLists, ResourceList resourceLists)
        {
            if (!_tables.ContainsKey(title))
                _tables.Add(title, new List<Dictionary<string, object?>>());
            return Task.FromResult(true);
        }

        public Task<bool> Finalize(string title)
        {
            return Task.FromResult(true);
        }

        public virtual Task<bool> CreateData(string title, ResourceList resourceLists)
        {
            if (!_tables.TryGetValue(title, out var rows))
                return Task.FromResult(false);
            rows.Add(resourceLists.Data.ToDictionary(resource => resource.Title, resource => resource.Data));
            return Task.FromResult(true);
        }

        public Task<List<ResourceList>> ReadData(string title, ResourceList particular)
        {
            var result = new List<ResourceList>();
            foreach (var row in MatchingRows(title, particular))
            {
                var resourceList = new ResourceList();
                foreach (var column in row)
                    resourceList.Data.Add(new ResourceList.Resource() { Title = column.Key, DataType = "TEXT", Data = column.Value });
                result.Add(resourceList);
            }
            return Task.FromResult(result);
        }

        public Task<bool> UpdateData(string title, ResourceList particular, JsonResourceList resourceLists)
        {
            var rows = MatchingRows(title, particular);
            foreach (var row in rows)
            {
                foreach (var resource in resourceLists.Data)
                {
                    row.TryGetValue(resource.Title, out var text);
                    var json = JObject.Parse(text as string ?? "{}");
                    json[resource.SubTitle] = resource.Data == null ? JValue.CreateNull() : JToken.FromObject(resource.Data);
                    row[resource.Title] = json.ToString(Formatting.None);
                }
            }
            return Task.FromResult(rows.Count > 0);
        }

        public Task<ResourceList> GetResourceTitle(string title) => throw new NotSupportedException();

        public Task<bool> UpdateResource(string title, ResourceList DropResouceLists, ResourceList AddResourceListsPrimary, ResourceList AddResourceListData) => throw new NotSupportedException();

        public Task<bool> UpdateData(string title, ResourceList particular, ResourceList resourceLists) => throw new NotSupportedException();

        public Task<bool> DeleteData(string title, ResourceList particular) => throw new NotSupportedException();

        /// <summary>
        /// particularの全項目と列の値が一致する行
        /// </summary>
        private List<Dictionary<string, object?>> MatchingRows(string title, ResourceList particular)
        {
            if (!_tables.TryGetValue(title, out var rows))
                return new List<Dictionary<string, object?>>();
            return rows.Where(row => particular.Data.All(item => row.TryGetValue(item.Title, out var value) && Equals(value, item.Data))).ToList();
        }
    }
}
