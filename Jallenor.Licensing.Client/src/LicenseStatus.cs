/// <summary>
/// Results of LicenseManager.GetLicenseStatus; Error means no license was loaded.
/// </summary>
public enum LicenseStatus
{
    Valid = 0,
    Expired = 1,
    NotActivated = 2,
    AssemblyNotValid = 3,
    VersionNotValid = 4,
    Error = 5
}
