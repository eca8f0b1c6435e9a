/*
 * Treats service records as equal when the port number and both remote endpoint strings match. The
 * hash is built from the same three fields, so equal records hash alike.
 */
using System;
using System.Collections.Generic;

sealed class EndpointComparer : IEqualityComparer<ServiceRecord>
{
    public Boolean Equals(ServiceRecord c1, ServiceRecord c2)
    {
        return c1.PortNumber == c2.PortNumber &&
            c1.Endpoint.Remote1 == c2.Endpoint.Remote1 &&
            c1.Endpoint.Remote2 == c2.Endpoint.Remote2;
    }

    public Int32 GetHashCode(ServiceRecord ic)
    {
        return ((-441401907 + EqualityComparer<String>.Default.GetHashCode(ic.Endpoint.Remote1)) * -1521134295 +
            EqualityComparer<String>.Default.GetHashCode(ic.Endpoint.Remote2)) * -1521134295 + ic.PortNumber.GetHashCode();
    }
}
