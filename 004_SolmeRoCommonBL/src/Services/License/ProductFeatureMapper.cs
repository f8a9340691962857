namespace SolmeRo.CommonBL.Services.License
{
    /// <summary>
    /// Names of the licence types that LicenseService reports in Type.
    /// </summary>
    public static class ProductFeatureMapper
    {
        public enum License_Type
        {
            Trial,
            Standard
        }
    }
}
