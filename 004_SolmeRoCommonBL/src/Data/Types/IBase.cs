/*
 * Contract for stored entities: a GUID key, a creation time and a property comparison.
 */
using SqlSugar;
using System;

namespace SolmeRo.CommonBL.Data.Types
{
    public interface IBase
    {
        Guid ID { get; set; }

        DateTime Created { get; set; }

        bool CheckProperties(IBase original);
    }
}
