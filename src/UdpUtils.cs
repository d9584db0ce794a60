/*
 * Resolves a hostname and returns a UdpClient connected to one randomly chosen address. It tries a
 * single IPv6 address first, then a single IPv4 address, and reports the chosen endpoint through
 * the out parameter. If both attempts fail, the first exception caught is rethrown. If the name
 * resolves to no address of either family, a plain Exception is thrown.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;

public static class UdpUtils
{
	public static UdpClient ConnectUDPClient (string hostname, int port, System.Random random, out IPEndPoint endPoint)
	{
		var addressList = Dns.GetHostAddresses (hostname);
		Debug.LogFormat (
			"ConnectUDPClient, addresses for {0}: {1}",
			hostname,
			string.Join (" | ", Array.ConvertAll (addressList, a => a.ToString ())));

		var ipv6addresses = addressList.Where (a => a.AddressFamily == AddressFamily.InterNetworkV6);
		var ipv4addresses = addressList.Where (a => a.AddressFamily == AddressFamily.InterNetwork);

		var ipv6Count = ipv6addresses.Count ();
		var ipv4Count = ipv4addresses.Count ();

		Exception exception = null;

		// Only one randomly picked IPv6 address is tried; the others are never attempted.
		if (ipv6Count > 0)
		{
			var index = random.Next (ipv6Count);
			var ip = ipv6addresses.ElementAt (index);

			var udp = new UdpClient (AddressFamily.InterNetworkV6);

			Debug.LogFormat ("ConnectUDPClient, connecting to ipv6 address {0}...", ip);
			try
			{
				var ipEndPoint = new IPEndPoint (ip, port);
				udp.Connect (ipEndPoint);

				endPoint = ipEndPoint;
				return udp;
			}
			catch (Exception e)
			{
				exception = e;

				Debug.LogFormat ("ConnectUDPClient, exception for ipv6 address {0}:{1} : {2}", ip, port, e);
			}
		}

		if (ipv4Count > 0)
		{
			var index = random.Next (ipv4Count);
			var ip = ipv4addresses.ElementAt (index);

			var udp = new UdpClient (AddressFamily.InterNetwork);

			Debug.LogFormat ("ConnectUDPClient, connecting to ipv4 address {0}...", ip);
			try
			{
				var ipEndPoint = new IPEndPoint (ip, port);
				udp.Connect (ipEndPoint);

				endPoint = ipEndPoint;
				return udp;
			}
			catch (Exception e)
			{
				// Keeps the IPv6 failure as the reported error when both families fail.
				if (exception == null)
				{
					exception = e;
				}

				Debug.LogFormat ("ConnectUDPClient, exception for ipv4 address {0}:{1} : {2}", ip, port, e);
			}
		}

		if (exception != null)
		{
			throw exception;
		}

		// Reached only when resolution returned neither an IPv4 nor an IPv6 address.
		throw new Exception ("ConnectUDPClient");
	}
}
