/*
 * Declares the identity and creation time every entity carries, plus a property comparison against
 * another instance.
 */
namespace SolmeRo.Common.Data.Types;

public interface IBase
{
    Guid ID { get; set; }

    DateTime Created { get; set; }

    bool CheckProperties(IBase original);
}
