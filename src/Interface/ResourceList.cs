/*
 * Defines the row descriptions passed to ILocalResourceAccessor. A ResourceList holds named, typed
 * cells. A JsonResourceList addresses a cell by Title plus SubTitle, which PrinterParameter uses
 * to save one key within a column.
 */
using System.Collections.Generic;

namespace BrivaVo.Common.Interface
{
    public class ResourceList
    {
        public readonly List<Resource> Data = new List<Resource>() { };
        public class Resource
        {
            public object? Data = null;
            public string Title = string.Empty;
            public string DataType = string.Empty;
        }
    }

    public class JsonResourceList
    {
        public readonly List<JsonResource> Data = new List<JsonResource>() { };
        public class JsonResource
        {
            public object? Data = null;
            public string Title = string.Empty;
            public string SubTitle = string.Empty;
        }
    }
}
