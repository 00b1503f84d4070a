using System;
using System.Collections.Generic;
using System.Linq;

namespace MelneRex
{
    /// <summary>
    /// Builds a map link for one or more addresses, using the URL scheme of the chosen map service.
    /// </summary>
    public class MapWeb
    {
        public MapWeb(MapTypes mapType = MapTypes.Google)
        {
            MapType = mapType;
            Addresses = new List<MapAddress>();            
        }

        public MapWeb(MapTypes mapType, MapAddress addr)
        {
            MapType = mapType;
            Addresses = new List<MapAddress>() { addr };
        }

        /// <summary>
        /// The list is kept by reference, not copied, so later changes to it show up in the next
        /// URL.
        /// </summary>
        public MapWeb(MapTypes mapType, List<MapAddress> addrs)
        {
            MapType = mapType;
            Addresses = addrs;
        }

        public MapTypes MapType { get; set; }

        public List<MapAddress> Addresses { get; set; }

        public string GetUrl() 
        {
            string url = "";

            //Address strings are passed in the format: 
            //street address, city or locality, state or province abbreviation (postal code may also be included) 

            switch (MapType)
            {
                case MapTypes.Google:
                    url = GetUrlGoogle();
                    break;
                case MapTypes.Bing:
                    url = GetUrlBing();
                    break;
                case MapTypes.Yahoo:
                    url = GetUrlYahoo();
                    break;
                case MapTypes.RandMcNally:
                    url = GetUrlRandMcNally();
                    break;
                default:
                    // A MapTypes value with no case here fails loudly instead of returning an
                    // empty link.
                    throw new InvalidOperationException("Invalid url type");
            }

            return url;
        }

        private string GetUrlGoogle()
        {
            if (Addresses.Count == 0)
                return string.Empty;

            // One address opens as a place. Two or more become a directions route in list order.
            if (Addresses.Count == 1)
                return ("https://www.google.com/maps/place/" + Uri.EscapeDataString(Addresses[0].ToString()));
            
            var baseUrl = "https://www.google.com/maps/dir/";

            // Each address is escaped on its own, so the "/" separators stay literal. Escaping
            // also turns any "/" inside an address into %2F.
            var addresses = Addresses.Select(a => Uri.EscapeDataString(a.ToString())).ToArray() ;
            return (baseUrl + string.Join("/", addresses));
        }

        private string GetUrlBing()
        {
            //A single address is shown as a location; several addresses are joined into a route of waypoints.

            if (Addresses.Count == 0)
                return string.Empty;

            string url = "";
            // A single address uses where1. Several addresses use rtp, where each waypoint is
            // prefixed "adr." and joined by "~". For example, A, B, C give rtp=adr.A~adr.B~adr.C.
            if(Addresses.Count == 1)
                url = "http://bing.com/maps/default.aspx?v=2&where1=" + Uri.EscapeDataString(Addresses[0].ToString());
            else
            {
                url = "http://bing.com/maps/default.aspx?v=2&rtp=adr." + Uri.EscapeDataString(Addresses[0].ToString());
                if (Addresses.Count > 1)
                {
                    for (int i = 1; i < Addresses.Count; i++)
                    {
                        url = url + "~adr." + Uri.EscapeDataString(Addresses[i].ToString());
                    }
                }
            }

            return url;
        }

        private string GetUrlYahoo()
        {
            //The first location is marked as the starting location (o=) and 
            //the last location as the destination (d=). If there are more than two addresses 
            //then each address in between is an intermediate map waypoint (w0, w1...wn). 
            //The waypoints are enumerated in a zero-based array, so the first waypoint 
            //is "w0=", the second is "w1=" and finally "wn=" where 'n' is one less than the number of waypoints. 

            if (Addresses.Count == 0)
                return string.Empty;

            var addr1 = Addresses.First();
            var url = "http://maps.yahoo.com/directions/?o=" + Uri.EscapeDataString(addr1.ToString());
            if (Addresses.Count > 1)
            {
                var addr2 = Addresses.Last();
                url += "&d=" + Uri.EscapeDataString(addr2.ToString());
            }

            // Waypoints are only the middle entries. For example, A, B, C, D give o=A, d=D, w0=B
            // and w1=C. With two addresses, no w parameters are added.
            if (Addresses.Count > 2)
            {
                for (int i = 1; i < (Addresses.Count - 1); i++)
                {
                    url += "&w" + (i-1) + "=" + Uri.EscapeDataString(Addresses[i].ToString());
                }
            }

            return url;
        }

        private string GetUrlRandMcNally()
        {
            //Each supplied address is passed as its own location parameter ("loc1", "loc2", ...),
            //so every address is marked on the map.

            if (Addresses.Count < 1)
                return "";

            var url = "http://maps.randmcnally.com/?s=screen";

            // Parameter numbering is one-based: loc1 is the first address.
            for (int i = 0; i < Addresses.Count; i++)
            {
                url += "&loc" + (i + 1).ToString() + "=" + Uri.EscapeDataString(Addresses[i].ToString());
            }

            return url;
        }

    }
}
