/*
 * Passes the four entity types Grosshaendler, Beleg, BelegPosition and Datei to
 * IDataStorage.InitTable, in that order, within a single Init call.
 */
using EinkaufsMonitorBL.Data.Types;
using EinkaufsMonitorBL.Data.Types.HT;
using SolmeRo.CommonBL.Data.Interface;

namespace EinkaufsMonitorBL.Data
{
    public static class EmDbTables
    {


        public static void Init(IDataStorage dataStorage)
        {
            dataStorage.InitTable(typeof(Grosshaendler));
            dataStorage.InitTable(typeof(Beleg));
            dataStorage.InitTable(typeof(BelegPosition));
            dataStorage.InitTable(typeof(Datei));
        }

    }
}
