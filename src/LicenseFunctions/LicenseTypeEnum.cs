namespace LicenseFunctions
{
    public enum LicenseTypeEnum
    {
        None,
        Trial,
        Commercial,
        CommercialOfflineActivated
    }
}
