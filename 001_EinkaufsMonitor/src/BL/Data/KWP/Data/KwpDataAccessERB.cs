/*
 * Exposes accessors for rebEinRechnung, rebBemerkung, rebTextMemo, rebZahlung and BankVerbindungen
 * rows, all on the one connection and lock of KwpDataAccessBase. The override runs from the base
 * Init, so every property returns null until then, despite its non-null type.
 */
using EinkaufsMonitor.BL.Data.KWP.Access;
using EinkaufsMonitor.BL.Data.KWP.Types;
using SolmeRo.Common.Data;

namespace EinkaufsMonitor.BL.Data.KWP.Data;

public class KwpDataAccessERB : KwpDataAccessBase
{
    #region -- Deklarationen --
    private IKwpAccess<rebEinRechnung>? _rebEinRechnungAccess;
    private IKwpAccess<rebBemerkung>? _rebBemerkungAccess;
    private IKwpAccess<rebTextMemo>? _rebTextMemoAccess;
    private IKwpAccess<rebZahlung>? _rebZahlungAccess;
    private IKwpAccess<BankVerbindungen>? _bankVerbindungenAccess;
    #endregion

    #region -- Properties --
    public IKwpAccess<rebEinRechnung> RebEinRechnungAccess
    {
        get => _rebEinRechnungAccess!;
    }

    public IKwpAccess<rebBemerkung> RebBemerkungAccess
    {
        get => _rebBemerkungAccess!;
    }

    public IKwpAccess<rebTextMemo> RebTextMemoAccess
    {
        get => _rebTextMemoAccess!;
    }

    public IKwpAccess<rebZahlung> RebZahlungAccess
    {
        get => _rebZahlungAccess!;
    }

    public IKwpAccess<BankVerbindungen> BankVerbindungenAccess
    {
        get => _bankVerbindungenAccess!;
    }
    #endregion

    protected override void Init()
    {
        // Only this accessor takes the supplied table name; the four below pass none, so
        // SetTableName is skipped for them.
        _rebEinRechnungAccess = GetGenericAccess<rebEinRechnung>(TableName);
        _rebBemerkungAccess = GetGenericAccess<rebBemerkung>();
        _rebTextMemoAccess = GetGenericAccess<rebTextMemo>();
        _rebZahlungAccess = GetGenericAccess<rebZahlung>();
        _bankVerbindungenAccess = GetGenericAccess<BankVerbindungen>();
    }
}
