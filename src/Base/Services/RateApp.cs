/*
 * Decides when to ask for an app rating, using a countdown kept in Application.Current.Properties
 * under EVENTS and a flag under SHOWN. ManageRating decrements the countdown once per call.
 * NeedToShowRatingPrompt reports true once the countdown reaches zero and SHOWN is not true.
 * HandleDialogAnswer then acts on the user's choice: YES opens the store review page and sets
 * SHOWN, so the prompt never returns. Any other answer restarts the countdown from
 * EventsUntilPromptMax and clears SHOWN; NO also tries email feedback, then a phone call. Every
 * method does nothing when IsRateAppEnabled is false.
 */
using Plugin.StoreReview;
using Xamarin.Forms;
using TorvaNia.Base.UIControls;
using TorvaNia.Configs;

namespace TorvaNia.Base.Services
{
    public static class RateApp
    {
        private const string EVENTS = "EventsUntilRatingPrompt";
        private const string SHOWN = "DidShowRatingPrompt";

        public static void ManageRating()
        {
            if (!AppConfigs.IsRateAppEnabled)
            {
                return;
            }

            int currentValue;

            if (Application.Current.Properties.ContainsKey(EVENTS))
            {
                currentValue = MiscUtils.GetAppIntProperty(EVENTS);

                // Floors at zero: a stored 1 becomes 0, and further calls keep it at 0.
                if (currentValue > 0)
                {
                    currentValue -= 1;
                }

                Application.Current.Properties[EVENTS] = currentValue;
            }
            else
            {
                // The first call counts itself. With a minimum of 5, the stored value is 4, and
                // four more calls bring it to 0.
                currentValue = AppConfigs.EventsUntilPromptMin;
                currentValue -= 1;
                Application.Current.Properties.Add(EVENTS, currentValue);
            }
        }

        public static bool NeedToShowRatingPrompt()
        {
            if (AppConfigs.IsRateAppEnabled)
            {
                if (Application.Current.Properties.ContainsKey(EVENTS))
                {
                    int currentValue = SafeConvert.ToInt(Application.Current.Properties[EVENTS]);

                    if (currentValue <= 0)
                    {
                        if (!HasPromptBeenShown())
                        {
                            return true;
                        }
                    }
                }
            }
            
            return false;
        }

        public static void HandleDialogAnswer(int answer, out bool wasAbleToLeaveFeedback)
        {
            // The raw int is cast without checking, so any value other than YES or NO takes the
            // non-YES branch without starting feedback.
            var promptAnswer = (RateAppAnswer)answer;

            bool wasShown = true;
            
            // Stays true unless the answer is NO and both the email and the phone attempt fail; it
            // is also true when rating is disabled.
            wasAbleToLeaveFeedback = true;

            if (!AppConfigs.IsRateAppEnabled)
            {
                return;
            }

            if (promptAnswer == RateAppAnswer.YES)
            {
                ShowRatingPrompt();
            }
            else
            {
                wasShown = false;
                // Restarting from the maximum makes the prompt eligible again only after that many
                // further ManageRating calls.
                MiscUtils.UpdateAppProperty(EVENTS, AppConfigs.EventsUntilPromptMax);
                if (promptAnswer == RateAppAnswer.NO)
                {
                    bool successful = MiscUtils.LeaveFeedbackEmail();

                    if (!successful)
                    {
                        successful = MiscUtils.MakeFeedbackPhoneCall();
                        if (!successful)
                        {
                            wasAbleToLeaveFeedback = false;
                        }
                    }
                }
            }

            MiscUtils.UpdateAppProperty(SHOWN, wasShown);
        }

        private static void ShowRatingPrompt()
        {
            var promptStore = new StoreReviewImplementation();
            string packageName = string.Empty;

            // Takes the package name from the Android application context and opens the review
            // page only when it is non-empty.
            packageName = Android.App.Application.Context.PackageName;

            if (!string.IsNullOrEmpty(packageName))
            {
                promptStore.OpenStoreReviewPage(packageName);
            }
        }

        /// <summary>
        /// True only when the key exists and its value converts to true.
        /// </summary>
        private static bool HasPromptBeenShown()
        {
            bool containsKey = Application.Current.Properties.ContainsKey(SHOWN);

            if (!containsKey)
            {
                return false;
            }
            
            if (!SafeConvert.ToBool(Application.Current.Properties[SHOWN]))
            {
                return false;
            }

            return true;
        }
    }
}
