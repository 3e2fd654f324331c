// Stand-in for the exchange (not the exchange): spot, margin, user-stream and deposit-address calls.
using System.Collections.Generic;

namespace BinanceStub
{
    public partial class Exchange
    {
        void InitSpot() { }

        void FillSpot(Order o, double price) { }

        object RouteSpot(string call, Dictionary<string, string> p, string query, string key)
        {
            throw new Refusal(-1, "Unknown path " + call);
        }
    }
}
