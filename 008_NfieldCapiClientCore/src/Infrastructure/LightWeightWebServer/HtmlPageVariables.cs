namespace Nfield.Capi.Client.Core.Infrastructure.LightWeightWebServer
{
    internal static class HtmlPageVariables
    {
        public static bool GetValue(string property)
        {
            bool result = false;

            switch (property.ToUpperInvariant())
            {
                case "TRUE":
                    result = true;
                    break;
                case "DEBUG":
                    result = IsDebug;
                    break;
            }

            return result;
        }

        private static bool IsDebug
        {
            get
            {
#if DEBUG
                return true;
#else
                return false;
#endif
            }
        }
    }
}
