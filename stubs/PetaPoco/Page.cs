// Stand-in for PetaPoco's Page<T> (only the members the connector reads).
namespace PetaPoco
{
    using System.Collections.Generic;

    public class Page<T>
    {
        public long TotalItems { get; set; }

        public List<T> Items { get; set; }
    }
}
