/*
 * Holds an IP address and a mask as two unparsed strings, in a sealed nested subclass of an
 * abstract partial base.
 */
using System.Net;
using System.Net.NetworkInformation;

public abstract partial class AddressMaskBase {

        public sealed class AddressMask( string ipAddress, string mask): AddressMaskBase
        {
            private readonly string ipAddress = ipAddress;
            private readonly string mask = mask;

            public string IPAddress { get => ipAddress; }
            public string Mask { get => mask; }
        }
    }
