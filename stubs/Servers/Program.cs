// Stand-in for the game's servers: the web API (WebApi) and the match server (MatchHost), both on
// 127.0.0.1. Usage: Servers [webPort] [matchPort]  (defaults 18080 and 18081).
using System;
using System.Threading;

namespace Servers
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			int webPort = args.Length > 0 ? int.Parse(args[0]) : 18080;
			int matchPort = args.Length > 1 ? int.Parse(args[1]) : 18081;
			WebApi web;
			MatchHost match;
			Start(webPort, matchPort, out web, out match);
			Console.WriteLine("web API on 127.0.0.1:" + webPort + ", match server on 127.0.0.1:" + matchPort);
			Thread.Sleep(Timeout.Infinite);
		}

		// Both servers, the match server telling the web API the ready items each game starts with and
		// each game's end for room/reward.
		public static void Start(int webPort, int matchPort, out WebApi web, out MatchHost match)
		{
			WebApi api = new WebApi(webPort, "127.0.0.1", matchPort);
			match = new MatchHost(matchPort);
			match.OnEnd = (ticket, rank, remainHp, acquireSp, killCnt) => api.ReportEnd(rank, remainHp, acquireSp, killCnt);
			match.OnStart = (ticket, items) => api.ReportItems(items);
			match.Start();
			api.Start();
			web = api;
		}
	}
}
