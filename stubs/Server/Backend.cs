// Stand-in for the game's backend: the endpoints by path (after the environment segment, see Request.Route).
namespace Server
{
    public class Backend
    {
        public Accounts Accounts = new Accounts();

        private AuthEndpoint auth;
        private GameDbEndpoint gameDb;
        private MessageQueueEndpoint messageQueue;
        private DiscoverEndpoint discover;
        public TrackerEndpoint Tracker;
        private DevMsgEndpoint devMsg;
        private BroadcastEndpoint broadcast;
        private AppVersionEndpoint appVersion;
        private PlatformEndpoint facebook;
        private PlatformEndpoint googlePlay;
        private SavegameEndpoint savegame;

        public Backend(string _devMsgFile, string _broadcastFile, string _appVersion, string _appLink)
        {
            auth = new AuthEndpoint(Accounts);
            gameDb = new GameDbEndpoint(Accounts, new FriendMessages(Accounts));
            messageQueue = new MessageQueueEndpoint(Accounts);
            discover = new DiscoverEndpoint(Accounts);
            Tracker = new TrackerEndpoint(Accounts);
            devMsg = new DevMsgEndpoint(Accounts, new OperatorFile(_devMsgFile));
            broadcast = new BroadcastEndpoint(new OperatorFile(_broadcastFile));
            appVersion = new AppVersionEndpoint(_appVersion, _appLink);
            facebook = PlatformEndpoint.Facebook(Accounts);
            googlePlay = PlatformEndpoint.GooglePlay(Accounts);
            savegame = new SavegameEndpoint(Accounts);
        }

        public Reply Handle(Request _request)
        {
            switch (_request.Route)
            {
                case "/v2/auth": return auth.Handle(_request);
                case "/v2/gamedb": return gameDb.Handle(_request);
                case "/v2/messagequeue": return messageQueue.Handle(_request);
                case "/v2/discover": return discover.Handle(_request);
                case "/v1/tracker": return Tracker.Handle(_request);
                case "/v2/devmsg": return devMsg.Handle(_request);
                case "/v2/broadcast": return broadcast.Handle(_request);
                case "/v2/appversion": return appVersion.Handle(_request);
                case "/v2/facebook": return facebook.Handle(_request);
                case "/v2/googleplay": return googlePlay.Handle(_request);
                case "/v2/savegame": return savegame.Handle(_request);
            }
            return Reply.Text(404, "ERR_NOT_FOUND");
        }
    }
}
