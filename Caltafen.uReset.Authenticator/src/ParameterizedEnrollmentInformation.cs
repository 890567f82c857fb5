/*
 * Carries a secret supplied at launch or enrollment into the setup view model.
 */
namespace Caltafen.uReset.Authenticator
{
    public class ParameterizedEnrollmentInformation
    {
        public ParameterizedEnrollmentInformation(string secret)
        {
            Secret = secret;
        }

        public string Secret { get; private set; }
    }
}
