// Stand-in for the game's server: socket messages about the connection, the account and the news.
using System.Text.Json;

namespace GameServer
{
	public sealed partial class GameServerStandIn
	{
		void registerAccountHandlers()
		{
			_handlers["get socket id"] = (s, d) => send(s, "socket id", new { SocketId = s.SocketId, SocketHash = s.Hash });
			_handlers["client locale"] = (s, d) => s.Locale = d.ValueKind == JsonValueKind.String ? d.GetString() : null;
			_handlers["client news version"] = (s, d) =>
			{
				if (News != null && (int)News["Version"] > Int(d))
					send(s, "news", News);
			};
			_handlers["ac:tr"] = (s, d) =>
			{
				var account = createAccount();
				loggedIn(s, account, "ac:tlr", account.ToUserModel());
			};
			_handlers["ac:tl"] = (s, d) =>
			{
				string token = Str(d, "Token");
				var account = token == null ? null : _accounts.Find(a => a.Token == token);
				if (account == null)
					send(s, "ac:tlf");
				else
					loggedIn(s, account, "ac:tlr", account.ToUserModel());
			};
			_handlers["auth"] = (s, d) =>
			{
				var account = findByEmail(Str(d, "Email"));
				if (account != null && account.Password == Str(d, "Password"))
				{
					loggedIn(s, account, "authresult", true);
				}
				else
				{
					s.AccountId = 0;
					send(s, "authresult", false);
				}
			};
			_handlers["autologin"] = (s, d) =>
			{
				string socialId = Str(d, "SocialId");
				var account = socialId == null ? null : _accounts.Find(a => a.SocialId == socialId);
				if (account == null)
				{
					account = createAccount();
					account.SocialId = socialId;
					account.DisplayName = Str(d, "SocialUsername");
				}
				loggedIn(s, account, "autologinresult", account.ToUserModel());
			};
			_handlers["ac:cdn"] = (s, d) =>
			{
				string name = Str(d, "DN");
				var account = accountOf(s);
				if (account != null)
					account.DisplayName = name;
				send(s, "ac:cdnr", new { DN = name });
			};
			_handlers["push ids"] = (s, d) =>
			{
				var account = accountOf(s);
				if (account != null)
				{
					account.PushId = Str(d, "id");
					account.PushToken = Str(d, "token");
				}
			};
		}

		/// <summary>Binds the account to the socket id, answers, then sends the account's free games and the online params.</summary>
		void loggedIn(Session s, ServerAccount account, string m, object payload)
		{
			s.AccountId = account.Id;
			send(s, m, payload);
			sendFreeGames(s, account);
			send(s, "online params", new { HalfPricePromotionEnabled = Settings.HalfPricePromotionEnabled });
		}

		void sendFreeGames(Session s, ServerAccount account)
		{
			send(s, "free solo games info", new { FreeGames = account.FreeSoloGames });
			send(s, "free ladder games info", new { FreeGames = account.FreeLadderGames });
		}
	}
}
