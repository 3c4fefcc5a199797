/*
 * A keyed, published payload whose Data is an untyped object that the consumer must cast or
 * deserialize.
 */
using System;

namespace RalteLix.Common.Models.Tx
{
    public class DataFile
    {
        public int Id { get; set; }

        public string Key { get; set; }

        public DateTime Published { get; set; }

        public object Data { get; set; }
    }
}
