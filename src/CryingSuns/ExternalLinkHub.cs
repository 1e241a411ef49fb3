/*
 * Opens fixed external web pages through Application.OpenURL. Each destination has one public,
 * parameterless, void method, so it can be bound to a UI button event in the Unity Inspector.
 */
using UnityEngine;

namespace CryingSuns
{
    public class ExternalLinkHub : MonoBehaviour
    {
        /// <summary>
        /// Exactly one Open method below reads each constant, and nothing else in this class uses
        /// them. Changing a destination means editing its string here.
        /// </summary>
        private const string FEEDBACK_URL       = "http://bit.ly/CryingSunsSurveyB13";
        private const string COMMUNITY_WEBPAGE  = "http://community.game.example/";
        private const string KICKSTARTER_WEBPAGE= "https://www.kickstarter.com/projects/example-creator/example-project?ref=REF_PLACEHOLDER&token=TOKEN_PLACEHOLDER";
        private const string BACKERKIT_LINK_WEBPAGE = "https://preorders.game.example/hosted_preorders";
        private const string STEAM_WEBPAGE      = "http://bit.ly/2MI0Xec";
        private const string GOG_WEBPAGE        = "https://www.gog.com/game/crying_suns";
        private const string FACEBOOK_WEBPAGE   = "https://www.facebook.com/cryingsuns/";
        private const string TWITTER_WEBPAGE    = "https://twitter.com/CryingSuns";
        private const string CNC_WEBPAGE        = "http://www.cnc.fr/";
        private const string REGION_WEBPAGE     = "https://www.laregion.fr/";
        private const string DISCORD            = "https://discordapp.com/invite/jgdQ7XY";

        /// <summary>
        /// Every method hands its string straight to Application.OpenURL, with no check and no
        /// return value. Whether and how the page opens is left to the platform.
        /// </summary>
        public void OpenFeedbackQuestionary()
        {
            Application.OpenURL(FEEDBACK_URL);
        }

        public void OpenForum()
        {
            Application.OpenURL(COMMUNITY_WEBPAGE);
        }

        public void OpenKickstarter()
        {
            Application.OpenURL(KICKSTARTER_WEBPAGE);
        }

        public void OpenBackerKit()
        {
            Application.OpenURL(BACKERKIT_LINK_WEBPAGE);
        }

        public void OpenSteamPage()
        {
            Application.OpenURL(STEAM_WEBPAGE);
        }

        public void OpenGogPage()
        {
            Application.OpenURL(GOG_WEBPAGE);
        }

        public void OpenFacebook()
        {
            Application.OpenURL(FACEBOOK_WEBPAGE);
        }

        public void OpenTwitter()
        {
            Application.OpenURL(TWITTER_WEBPAGE);
        }

        public void OpenCNC()
        {
            Application.OpenURL(CNC_WEBPAGE);
        }

        public void OpenRegion()
        {
            Application.OpenURL(REGION_WEBPAGE);
        }

        public void OpenDiscord()
        {
            Application.OpenURL(DISCORD);
        }
    }
}
