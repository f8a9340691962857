/*
 * Contract with one method, EnsureSettings, which takes and returns nothing.
 */
namespace SolmeRo.CommonBL.Services
{
    public interface ISettingHandler
    {
        void EnsureSettings();
    }
}
