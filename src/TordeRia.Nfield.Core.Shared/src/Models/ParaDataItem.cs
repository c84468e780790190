/*
 * A single named paradata entry whose value is any JSON token: a scalar, an array or an object.
 */
using Newtonsoft.Json.Linq;

namespace TordeRia.Nfield.Models
{
    public class ParaDataItem
    {
        public string Name { get; set; }
        public JToken Value { get; set; }
    }
}
