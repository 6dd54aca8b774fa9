// Stand-in for the game's server: the shop (store manifest from data/store-manifest.json, its images, purchases).
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServer
{
	public sealed partial class GameServerStandIn
	{
		readonly HashSet<string> _processedReceipts = new HashSet<string>();

		/// <summary>The store manifest (data/store-manifest.json); replaceable. Ball stock is kept in its QuantityInStock.</summary>
		public JsonNode StoreManifest { get; set; }

		object answerShopApi(string api, JsonElement body)
		{
			if (api != "store-manifest")
				return null;
			// Image addresses point at this server, whatever port the file names.
			var manifest = StoreManifest.DeepClone();
			foreach (var image in items("Images", manifest))
				image["Url"] = new UriBuilder((string)image["Url"]) { Scheme = "https", Host = "127.0.0.1", Port = Port }.Uri.ToString();
			return manifest;
		}

		static readonly byte[] _blankImage = UnityEngine.StandIn.Renderer.BlankPng(8, 8);

		/// <summary>"/images/{id}.png" of a manifest image: a small blank PNG.</summary>
		byte[] answerFile(string path)
		{
			if (!path.StartsWith("/images/") || !path.EndsWith(".png") || !int.TryParse(path[8..^4], out int id))
				return null;
			return items("Images").Any(i => Num(i, "Id") == id) ? _blankImage : null;
		}

		void registerShopHandlers()
		{
			_handlers["open store"] = (s, d) =>
			{
				send(s, "store manifest version", Num(StoreManifest, "Version"));
				send(s, "live product data", items("Balls").Where(b => Flag(b, "IsStockProduct")).Select(liveData).ToList());
			};
			_handlers["buy ball"] = (s, d) =>
			{
				var account = accountOf(s);
				if (account != null)
					buyBall(s, account, Int(d));
			};
			_handlers["buy ball container"] = (s, d) =>
			{
				var account = accountOf(s);
				var bag = items("BallContainers").FirstOrDefault(b => Num(b, "Id") == Int(d));
				if (account == null)
					return;
				if (bag == null || !Flag(bag, "AvailableInStore"))
				{
					send(s, "item not available for purchase");
					return;
				}
				if (!paySilver(s, account, Num(bag, "SilverCreditsPrice")))
					return;
				account.BallCapacity += Num(bag, "Capacity");
				send(s, "ball container purchase done", new { BallContainerId = Num(bag, "Id"), NewCapacity = account.BallCapacity, CreditsLeft = account.Credits });
			};
			_handlers["buy gold priced cp"] = (s, d) =>
			{
				var account = accountOf(s);
				var pack = items("CreditsPacks").FirstOrDefault(p => Num(p, "Id") == Int(d) && Num(p, "GoldCreditsPrice") > 0);
				if (account == null)
					return;
				if (pack == null || !Flag(pack, "AvailableInStore"))
				{
					send(s, "item not available for purchase");
					return;
				}
				int price = Num(pack, "GoldCreditsPrice");
				if (account.GoldCredits < price)
				{
					send(s, "gcpr", packResponse(3, 0, account, 0, 0));
					return;
				}
				account.GoldCredits -= price;
				send(s, "gcpr", credit(0, account, pack));
			};
			_handlers["sto:cgs"] = (s, d) =>
			{
				var account = accountOf(s);
				if (account == null)
					return;
				int gold = Int(d);
				// Rate of the smallest silver pack priced in gold, as the client computes it.
				var reference = items("CreditsPacks").Where(p => Num(p, "SilverCreditsGiven") > 0 && Num(p, "GoldCreditsPrice") > 0)
					.OrderBy(p => Num(p, "SilverCreditsGiven")).FirstOrDefault();
				if (reference != null && gold > 0 && account.GoldCredits >= gold)
				{
					account.GoldCredits -= gold;
					account.Credits += gold * Num(reference, "SilverCreditsGiven") / Num(reference, "GoldCreditsPrice");
				}
				send(s, "sto:cgsr", new { C = account.Credits, GC = account.GoldCredits });
			};
			_handlers["unlock course"] = (s, d) =>
			{
				var account = accountOf(s);
				if (account == null)
					return;
				int course = Int(d), price = Settings.CourseUnlockGoldPrice;
				string refusal = !Settings.Courses.Contains(course) ? "unknown course"
					: account.Courses.Contains(course) ? "already unlocked"
					: account.GoldCredits < price ? "insufficient funds" : null;
				if (refusal == null)
				{
					account.GoldCredits -= price;
					account.Courses.Add(course);
				}
				send(s, "course unlock response", new { Unlocked = refusal == null, Message = refusal, UpdatedUserCourses = account.Courses, UpdatedGoldCredits = account.GoldCredits });
			};
			_handlers["process android credits purchase"] = (s, d) =>
			{
				var account = accountOf(s);
				if (account == null)
					return;
				string receipt = Str(d, "Receipt"), productId = Str(d, "ProductId");
				int clientPurchaseId = Int(d, "ClientPurchaseId");
				var pack = items("CreditsPacks").FirstOrDefault(p => Num(p, "GoldCreditsPrice") == 0 && productId != null && (string)p["GooglePlayProductId"] == productId);
				if (string.IsNullOrEmpty(receipt) || pack == null || Settings.RejectIapReceipts)
					send(s, "iap purchase response", packResponse(1, clientPurchaseId, account, 0, 0));
				else if (!_processedReceipts.Add(receipt))
					send(s, "iap purchase response", packResponse(2, clientPurchaseId, account, 0, 0));
				else
					send(s, "iap purchase response", credit(clientPurchaseId, account, pack));
			};
		}

		void buyBall(Session s, ServerAccount account, int id)
		{
			var ball = items("Balls").FirstOrDefault(b => Num(b["BallProperties"], "Id") == id);
			if (ball == null || !Flag(ball, "AvailableInStore"))
			{
				send(s, "item not available for purchase");
				return;
			}
			if (account.Balls.Contains(id))
			{
				send(s, "ball purchase already owned", new { BallId = id });
				return;
			}
			bool stock = Flag(ball, "IsStockProduct");
			if (stock && Num(ball, "QuantityInStock") <= 0)
			{
				send(s, "ball out of stock");
				return;
			}
			// An empty list means the built-in balls; the first purchase keeps ball 1, which every lane needs.
			var balls = account.Balls.Count == 0 ? new List<int> { 1 } : account.Balls.ToList();
			balls.Add(id);
			if (balls.Count > account.BallCapacity)
			{
				send(s, "ball purchase no capacity");
				return;
			}
			if (!paySilver(s, account, Num(ball, "SilverCreditsPrice")))
				return;
			account.Balls = balls;
			send(s, "ball purchase done", new { BallId = id, CreditsLeft = account.Credits });
			send(s, "user balls", new { BallIds = account.Balls });
			if (stock)
			{
				ball["QuantityInStock"] = Num(ball, "QuantityInStock") - 1;
				pushToAll("live product data patch", JsonSerializer.Serialize(liveData(ball), Json));
			}
		}

		bool paySilver(Session s, ServerAccount account, int price)
		{
			if (account.Credits < price)
			{
				send(s, "item purchase insufficient funds", new { CreditsNeeded = price - account.Credits });
				return false;
			}
			account.Credits -= price;
			return true;
		}

		/// <summary>Gives the pack's silver and gold credits and returns the response (Status 0).</summary>
		static object credit(int clientPurchaseId, ServerAccount account, JsonNode pack)
		{
			int silver = Num(pack, "SilverCreditsGiven"), gold = Num(pack, "GoldCreditsGiven");
			account.Credits += silver;
			account.GoldCredits += gold;
			return packResponse(0, clientPurchaseId, account, silver, gold);
		}

		static object packResponse(int status, int clientPurchaseId, ServerAccount account, int silverGiven, int goldGiven)
		{
			return new { Status = status, ClientPurchaseId = clientPurchaseId, CreditsGiven = silverGiven, NewCredits = account.Credits, GoldCreditsGiven = goldGiven, NewGoldCredits = account.GoldCredits };
		}

		static object liveData(JsonNode ball)
		{
			return new { ProductId = Num(ball["BallProperties"], "Id"), ShowStock = true, StockValue = Num(ball, "QuantityInStock") };
		}

		static int Num(JsonNode node, string name)
		{
			return (int?)node?[name] ?? 0;
		}

		static bool Flag(JsonNode node, string name)
		{
			return (bool?)node?[name] ?? false;
		}

		IEnumerable<JsonNode> items(string list, JsonNode manifest = null)
		{
			return ((manifest ?? StoreManifest)[list] as JsonArray ?? new JsonArray()).Where(n => n != null);
		}
	}
}
