// Stand-in for Plugin.Fingerprint: the fingerprint check is a yes/no question on the phone screen.
using System;
using System.Threading.Tasks;
using Plugin.Fingerprint.Abstractions;

namespace Plugin.Fingerprint
{
    /// <summary>
    /// The fingerprint reader of the phone.
    /// </summary>
    public static class CrossFingerprint
    {
        /// <summary>
        /// Filled by the phone stand-in: shows the reason and answers whether the user confirms.
        /// While it is not set the phone has no fingerprint reader.
        /// </summary>
        public static Func<string, Task<bool>> AskYesNo { get; set; }

        public static FingerprintImplementation Current { get; } = new FingerprintImplementation();
    }

    /// <summary>
    /// Authenticates by asking the user yes or no.
    /// </summary>
    public class FingerprintImplementation
    {
        /// <summary>
        /// The same yes/no question stands for a fingerprint and for the alternative (device PIN).
        /// </summary>
        public Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false)
        {
            return Task.FromResult(CrossFingerprint.AskYesNo != null);
        }

        public async Task<FingerprintAuthenticationResult> AuthenticateAsync(string reason)
        {
            var ask = CrossFingerprint.AskYesNo;
            return new FingerprintAuthenticationResult(ask != null && await ask(reason));
        }
    }
}

namespace Plugin.Fingerprint.Abstractions
{
    public class FingerprintAuthenticationResult
    {
        public FingerprintAuthenticationResult(bool authenticated)
        {
            Authenticated = authenticated;
        }

        public bool Authenticated { get; }
    }
}
