/*
 * Answers the startup license check; its result is always true.
 */
namespace Brarovo.Front.Api.EfstaFr.Service.Project.Validators
{
    static class LicenseValidator
    {
        public static bool IsLicenseValid()
        {
            return true;
        }
    }
}
