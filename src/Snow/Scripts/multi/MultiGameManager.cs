/*
 * Holds a WebsocketClient that Connect creates; the client opens its socket in its own
 * constructor. Update forwards each frame to the client once it exists. The other callbacks only
 * log or do nothing.
 */
using Snow.Main;
using Snow.Utils;

namespace Snow.Scripts.multi
{
    public class MultiGameManager : Singleton<MultiGameManager>
    {
        private WebsocketClient _websocketClient;

        public MultiGameManager()
        {
        }

        public void Connect()
        {
            var characterName = GameManager.Instance.GameData.activeCharacter;
            _websocketClient = new WebsocketClient();
        }

        /// <summary>
        /// Hands each frame to the client, which reads its command keys there.
        /// </summary>
        void Update()
        {
            // Null until Connect runs, so frames before that do nothing.
            if (_websocketClient != null)
            {
                _websocketClient.Update();
            }
        }

        public void OnConnected(bool connect)
        {
            if (connect)
            {
                CDebug.Log("OnConnected");
            }
        }

        public void OnInitReceived()
        {
        }


        public void Disconnect()
        {
        }
    }
}
