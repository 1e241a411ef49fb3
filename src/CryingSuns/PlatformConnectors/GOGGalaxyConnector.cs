/*
 * A MonoBehaviour singleton that owns the GOG Galaxy session. Awake publishes Instance. OnEnable
 * initializes the SDK with the serialized client credentials, creates the auth listener and starts
 * sign-in. Update pumps ProcessData every frame, and OnDestroy shuts the SDK down. When
 * authentication succeeds, the listener stores the user's Galaxy ID on Instance and requests stats
 * and achievements, which leads to GOGAchievementHandler's retrieval callback. Initialized records
 * whether Init completed without throwing.
 */
using Galaxy.Api;
using UnityEngine;
using UnityEngine.Assertions;

namespace CryingSuns.PlatformConnectors
{
    public class GOGGalaxyConnector : MonoBehaviour
    {
        private class AuthenticationListener : GlobalAuthListener
        {
            public override void OnAuthFailure(IAuthListener.FailureReason failureReason)
            {
                Debug.LogErrorFormat("Auth failed (reason: {0})", failureReason);
            }

            public override void OnAuthLost()
            {
                Debug.LogErrorFormat("Auth lost");
            }

            public override void OnAuthSuccess()
            {
                try
                {
                    GalaxyID _userGalaxyID = GalaxyInstance.User().GetGalaxyID();
                    // Goes through the static Instance, which Awake sets before OnEnable creates
                    // this listener.
                    Instance.UserGalaxyID = _userGalaxyID;
                    GalaxyInstance.Stats().RequestUserStatsAndAchievements();
                }
                catch (GalaxyInstance.Error _error)
                {
                    Debug.LogException(_error);
                }
            }
        }

        private AuthenticationListener                      authListener;

        [SerializeField]
        private string clientID = "";
        [SerializeField]
        private string clientSecret = "";
        public GalaxyID UserGalaxyID{ get; private set;}
        
        public static GOGGalaxyConnector      Instance { get; private set; }
        public bool Initialized { get; private set; }        

        void Awake()
        {
            // A second connector fails the assertion, and then overwrites Instance anyway.
            Assert.IsNull(Instance, "It must exist only one GOGGalaxyConnector instance");
            Instance = this;
        }

        void OnEnable()
        {
            // Runs on every enable, not just the first. Sign-in is attempted even when Init
            // failed; any resulting SDK error is caught and logged.
            Init();
            ListenersInit();
            SignIn();
        }

        void Update()
        {
            // Galaxy delivers listener callbacks from ProcessData, so the auth and achievement
            // callbacks depend on this per-frame call.
            GalaxyInstance.ProcessData();
        }

        void OnDestroy()
        {
            GalaxyInstance.Shutdown(true);
        }

        private void Init()
        {
            InitParams _param = new InitParams(clientID, clientSecret);
            Debug.Log("Initializing GalaxyPeer instance...");

            try
            {
                GalaxyInstance.Init(_param);
                // Set only after Init returns without throwing. GOGAchievementHandler checks this
                // flag before every call.
                Initialized = true;
            }
            catch (GalaxyInstance.Error _error)
            {
                Debug.LogWarning("Init failed for reason " + _error);
                Initialized = false;
            }
        }

        private void ListenersInit()
        {
            if (authListener == null)
            {
                authListener = new AuthenticationListener();
            }
        }

        private void ListenersDispose()
        {
            if (authListener != null)
            {
                authListener.Dispose();
            }
        }

        private void SignIn()
        {
            Debug.Log("Signing user in...");
            try
            {
                GalaxyInstance.User().SignInGalaxy();
            }
            catch (GalaxyInstance.Error _error)
            {
                Debug.LogWarning("SignIn failed for reason " + _error);
            }
        }
        
        /// <summary>
        /// Returns false both when the user is not signed in and when the SDK throws. Passing
        /// silent suppresses every log line.
        /// </summary>
        public bool IsSignedIn(bool silent = false)
        {
            bool _isSignedIn = false;
            if (!silent)
                Debug.Log("Checking SignedIn status...");
            try
            {
                _isSignedIn = GalaxyInstance.User().SignedIn();
                if (!silent)
                    Debug.Log("User SignedIn: " + _isSignedIn);
            }
            catch(GalaxyInstance.Error _error)
            {
                if (!silent)
                    Debug.LogWarning("Could not check user signed in status for reason " + _error);
            }
            return _isSignedIn;
        }

        /// <summary>
        /// Same pattern as IsSignedIn: any SDK error is reported as false.
        /// </summary>
        public bool IsLoggedOn(bool silent = false)
        {
            bool _isLoggedOn = false;
            if (!silent)
                Debug.Log("Checking LoggedOn status...");
            try
            {
                _isLoggedOn = GalaxyInstance.User().IsLoggedOn();
                if (!silent)
                    Debug.Log("User logged on: " + _isLoggedOn);
            }
            catch(GalaxyInstance.Error _error)
            {
                if (!silent)
                    Debug.LogWarning("Could not check user logged on status for reason " + _error);
            }
            return _isLoggedOn;
        }
    }   
}
