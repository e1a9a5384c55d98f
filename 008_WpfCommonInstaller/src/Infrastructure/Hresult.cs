/*
 * Treats a zero or positive HRESULT status as success, and a negative one as failure.
 */
namespace WpfCommonInstaller.Infrastructure
{
    class Hresult
    {
        public static bool Succeeded(int status)
        {
            return status >= 0;
        }
    }
}
