/*
 * Extends the mapper with a from-database converter chosen by destination type instead of by
 * property.
 */
using System;

namespace PetaPoco
{
    public interface IMapper2 : IMapper
    {
        Func<object,object> GetFromDbConverter(Type DestType, Type SourceType);
    }
}
