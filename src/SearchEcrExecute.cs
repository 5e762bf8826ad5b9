/*
 * Finds registers on the local IPv4 networks by broadcasting the text "INFO" over UDP to port 5002
 * on each subnet of every active, non-loopback interface. It then collects replies on the same
 * client. Each reply becomes a DaneKasy that is added to Results. The broadcasts are all sent
 * before any reply is read.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace ObveNor
{
    public class SearchEcrExecute : Execute
    {
        public int ReadTimeout { get; protected set; }
        public int WriteTimeout { get; protected set; }

        public List<DaneKasy> Results { get; protected set; } = null;

        /// <summary>
        /// ReadTimeout also sets how long the search keeps listening after the last reply, since
        /// one silent read of that length ends it.
        /// </summary>
        public SearchEcrExecute(ProgressInfo progress, int readTimeout = 1000, int writeTimeout = 1000)
            : base(progress)
        {
            this.ReadTimeout = readTimeout;
            this.WriteTimeout = writeTimeout;
        }

        protected override void Init()
        {
            base.Init();

            Progress.Start("Wyszukiwanie kas dostępnych w sieci");
        }

        protected override async Task Action()
        {
            UdpClient client = null;

            try
            {
                client = new UdpClient(AddressFamily.InterNetwork);
                client.EnableBroadcast = true;

                var token = GetCancellationToken();

                foreach (var networkInterface in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if ((networkInterface.OperationalStatus == OperationalStatus.Up) && (networkInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback))
                    {
                        foreach (var unicast in networkInterface.GetIPProperties().UnicastAddresses)
                        {
                            if (unicast.Address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                byte[] addressBytes = unicast.Address.GetAddressBytes();
                                // Only addresses whose address and mask both have four bytes go on
                                // to the broadcast calculation.
                                byte[] maskBytes = unicast.IPv4Mask.GetAddressBytes();

                                if ((addressBytes != null) && (addressBytes.Length == 4) && (maskBytes != null) && (maskBytes.Length == 4))
                                {
                                    for (int i = 0; i < 4; ++i)
                                    {
                                        addressBytes[i] |= (byte)(maskBytes[i] ^ 0xFF);
                                    }

                                    IPEndPoint broadcast = new IPEndPoint(new IPAddress(addressBytes), 5002);

                                    // A failed send on one subnet is ignored, so the remaining
                                    // interfaces are still tried.
                                    try
                                    {
                                        await client.SendAsync(broadcast, "INFO", WriteTimeout, token);
                                    }
                                    catch
                                    {
                                    }

                                    token.ThrowIfCancellationRequested();
                                }
                            }
                        }
                    }
                }

                // The list is created only after all broadcasts are sent. If cancellation is
                // raised while sending, Results stays null and Done reports failure. Once
                // listening starts, a search with no answers still succeeds with an empty list.
                Results = new List<DaneKasy>();

                // Replies keep being read until one read waits ReadTimeout with no data. A reply
                // that fails to parse is dropped and reading continues; any other read error ends
                // the search with that error.
                while (true)
                {
                    try
                    {
                        var response = await client.ReadPacketAsync<ResponseInfo>(ReadTimeout, token);
                        // The pair's parts go to DaneKasy in the same order as DaneKasy(EndPoint,
                        // response) in ReadEcrInfoExecute: first the sender, then the parsed
                        // reply.
                        Results.Add(new DaneKasy(response.Item1, response.Item2));
                    }
                    catch (TimeoutException)
                    {
                        break;
                    }
                    catch (Newtonsoft.Json.JsonException)
                    {
                    }
                    token.ThrowIfCancellationRequested();
                }
            }

            catch (TimeoutException)
            {
                // Ignoruj wyjątki.
            }

            finally
            {
                // Disposing the client releases the UDP port on every outcome, including
                // cancellation and read errors.
                client?.Dispose();
            }
        }

        protected override bool Done()
        {
            return Results != null;
        }
    }
}
