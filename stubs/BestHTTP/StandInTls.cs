// Not BestHTTP's API: the stand-in's own TLS setting for the host and tests. HTTPRequest and WebSocket check a
// server's certificate as .NET does; the certificate set here (the server stand-in's self-signed one) is trusted
// as a root besides the system's.
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace BestHTTP.StandIn
{
	public static class Tls
	{
		public static X509Certificate2 TrustedCertificate { get; set; }

		/// <summary>Accepts a certificate valid for the host that chains to a system root or to TrustedCertificate.</summary>
		public static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
		{
			if (errors == SslPolicyErrors.None)
				return true;
			X509Certificate2 trusted = TrustedCertificate;
			if (trusted == null || certificate == null || errors != SslPolicyErrors.RemoteCertificateChainErrors)
				return false;
			using (var custom = new X509Chain())
			{
				custom.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
				custom.ChainPolicy.CustomTrustStore.Add(trusted);
				custom.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
				return custom.Build(new X509Certificate2(certificate));
			}
		}
	}
}
