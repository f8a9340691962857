/*
 * Lists the modes a view model can run in, with Unknown first.
 */
namespace SolmeRo.Common.ViewModels;

public enum VMMode
{
    Unknown,
    Edit,
    Create,
    Copy,
    View
}
