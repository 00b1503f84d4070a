/*
 * Holds a postal address in six string fields and formats it as a single comma-separated line,
 * which the map URL builders use. Blank or whitespace-only parts are skipped when formatting.
 */
using System;

namespace MelneRex
{
    public class MapAddress
    {
        private string _street1 = "";
        private string _street2 = "";
        private string _city = "";
        private string _state = "";
        private string _zipCode = "";
        private string _country = "";

        /// <summary>
        /// Parameters default to "", but null may be passed; ToString treats null the same as
        /// blank.
        /// </summary>
        public MapAddress(string street1="", string street2="", string city="", string state="", string zipCode="", string country="")
        {
            _street1 = street1;
            _street2 = street2;
            _city = city;
            _state = state;
            _zipCode = zipCode;
            _country = country;
        }

        public string Street1
        {
            get { return _street1; }
            set { _street1 = value; }
        }

        public string Street2
        {
            get { return _street2; }
            set { _street2 = value; }
        }

        public string City
        {
            get { return _city; }
            set { _city = value; }
        }

        public string State
        {
            get { return _state; }
            set { _state = value; }
        }

        public string ZipCode
        {
            get { return _zipCode; }
            set { _zipCode = value; }
        }

        public string Country
        {
            get { return _country; }
            set { _country = value; }
        }


        public override string ToString()
        {
            var addrFormat = "";

            // Street and city parts end in ", ", state ends in a space and zip in nothing. For
            // street1 "A", city "B", state "S" and zip "Z" the result is "A, B, S Z".
            addrFormat += !string.IsNullOrWhiteSpace(_street1) ? _street1 + ", " : "";
            addrFormat += !string.IsNullOrWhiteSpace(_street2) ? _street2 + ", " : "";
            addrFormat += !string.IsNullOrWhiteSpace(_city) ? _city + ", " : "" ;
            addrFormat += !string.IsNullOrWhiteSpace(_state) ? _state + " " : "";
            addrFormat += !string.IsNullOrWhiteSpace(_zipCode) ? _zipCode : "";

            // Trim removes the trailing space left by the last part, and the check below removes
            // one trailing comma. With only street1 "A" the text goes from "A, " to "A," to "A".
            addrFormat = addrFormat.Trim();            
            if(addrFormat.Length > 0 && addrFormat.Substring(addrFormat.Length-1,1) == ","){
                addrFormat = addrFormat.Substring(0, addrFormat.Length - 1);
            }
            return addrFormat;
        }
    }
}
