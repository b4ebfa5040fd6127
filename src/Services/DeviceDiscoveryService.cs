/*
 * Finds devices on the local network in two ways: TCP-probing every host of each local /24 prefix
 * on the printer port, and a UDP broadcast handshake by which clients locate the main
 * cash-register machine. The server side is one background beacon thread that listens on
 * DiscoveryUdpPort and answers each DiscoveryRequestMessage with text built by
 * FormatServerBeaconMessage; clients broadcast the same request and decode replies with
 * ParseServerBeaconMessage, so those two methods must stay in step. Beacon state (_beaconRunning,
 * _beaconListener, _beaconThread) is shared between caller threads and the beacon thread and is
 * changed only under _beaconLock. Async methods run on the thread pool and report through
 * callbacks that run off the caller's thread, and most errors are swallowed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using AlteDex.Models;

namespace AlteDex.Services
{
    public static class DeviceDiscoveryService
    {
        public const int DefaultPrinterPort = 9100;
        /// <summary>
        /// The beacon listener and both broadcast methods use this one port, so StartServerBeacon,
        /// DiscoverMainServerAsync and CheckIfAnotherServerExists stay matched.
        /// </summary>
        public const int DiscoveryUdpPort = 35350;
        public const string DiscoveryRequestMessage = "DISCOVER_ALTEDEX_SERVER";
        /// <summary>
        /// Every reply begins with this prefix; ParseServerBeaconMessage rejects any message that
        /// does not.
        /// </summary>
        public const string DiscoveryResponsePrefix = "ALTEDEX_SERVER|";

        /// <summary>
        /// Set when StartServerBeacon takes the lock and cleared by StopServerBeacon or by the
        /// beacon thread's exit; while set, a further start call returns at once.
        /// </summary>
        private static bool _beaconRunning = false;
        private static readonly object _beaconLock = new object();
        private static UdpClient _beaconListener = null;
        /// <summary>
        /// Identifies the current beacon thread; a thread that finds it pointing elsewhere knows a
        /// restart has replaced it and leaves the shared state alone.
        /// </summary>
        private static Thread _beaconThread = null;

        /// <summary>
        /// Mahalliy xostning barcha IPv4 tarmoq interfeyslaridagi subnet prefikslarni (masalan, "192.168.1.") qaytaradi.
        /// </summary>
        public static List<string> GetLocalSubnetPrefixes()
        {
            List<string> prefixes = new List<string>();
            try
            {
                NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();
                foreach (NetworkInterface adapter in adapters)
                {
                    // Down adapters and loopback adapters are skipped so only live interfaces
                    // yield prefixes.
                    if (adapter.OperationalStatus != OperationalStatus.Up)
                        continue;
                    if (adapter.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                        continue;

                    var properties = adapter.GetIPProperties();
                    foreach (UnicastIPAddressInformation ip in properties.UnicastAddresses)
                    {
                        if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            string address = ip.Address.ToString();
                            // Loopback and link-local 169.254.x.x addresses are left out, since
                            // neither is a routable LAN address to scan.
                            if (address.StartsWith("127.") || address.StartsWith("169.254."))
                                continue;

                            int lastDot = address.LastIndexOf('.');
                            if (lastDot > 0)
                            {
                                string prefix = address.Substring(0, lastDot + 1);
                                // Two addresses on the same /24 yield one prefix, so that subnet
                                // is scanned once.
                                if (!prefixes.Contains(prefix))
                                    prefixes.Add(prefix);
                            }
                        }
                    }
                }
            }
            catch { }

            // If nothing qualified, or enumeration threw before any prefix was found, the scan
            // still gets one prefix to try; prefixes found before an exception are kept without
            // the fallback.
            if (prefixes.Count == 0)
            {
                prefixes.Add("192.168.1.");
            }

            return prefixes;
        }

        /// <summary>
        /// Tarmoq bo'yicha ulangan termal printerlarni avtomatik qidiradi (Asinxron usulda)
        /// </summary>
        public static void ScanNetworkPrintersAsync(Action<DiscoveredPrinter> onPrinterFound, Action onComplete, int timeoutMs = 250)
        {
            // All work runs on a pool thread so the caller returns at once; onPrinterFound may be
            // called from many pool threads concurrently, and onComplete once at the end, never on
            // the caller's thread.
            ThreadPool.QueueUserWorkItem(param =>
            {
                try
                {
                    List<string> subnets = GetLocalSubnetPrefixes();
                    foreach (var subnet in subnets)
                    {
                        // Each subnet gets its own countdown of 254, one signal per host .1 to
                        // .254, so subnets are scanned one after another while the hosts within
                        // one are probed in parallel.
                        using (var countdown = new CountdownEvent(254))
                        {
                            for (int i = 1; i <= 254; i++)
                            {
                                string ip = subnet + i.ToString();
                                ThreadPool.QueueUserWorkItem(state =>
                                {
                                    string targetIp = (string)state;
                                    try
                                    {
                                        CheckSingleHost(targetIp, DefaultPrinterPort, timeoutMs, onPrinterFound);
                                    }
                                    finally
                                    {
                                        // Signalling in finally counts every probe even when it
                                        // throws; a probe that ends after the wait below finds the
                                        // countdown already disposed by the using block, and that
                                        // exception is swallowed.
                                        try { countdown.Signal(); }
                                        catch (ObjectDisposedException) { }
                                    }
                                }, ip);
                            }
                            // Returns when all 254 probes have signalled or after 8 seconds,
                            // whichever comes first, so one slow subnet delays the next by at most
                            // that long; probes still running carry on and can still report
                            // printers.
                            countdown.Wait(8000); // 8 soniya maksimum kutish
                        }
                    }
                }
                catch { }
                finally
                {
                    // Runs after the last prefix and also when prefix lookup or queueing throws,
                    // so a set onComplete always learns the scan has ended.
                    if (onComplete != null)
                    {
                        try { onComplete(); }
                        catch { }
                    }
                }
            });
        }

        /// <summary>
        /// A host counts as a printer only because something accepted a TCP connection on the port
        /// within timeoutMs; nothing is sent or read.
        /// </summary>
        private static void CheckSingleHost(string ip, int port, int timeoutMs, Action<DiscoveredPrinter> onFound)
        {
            Stopwatch sw = Stopwatch.StartNew();
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    IAsyncResult result = client.BeginConnect(ip, port, null, null);
                    // BeginConnect with a timed wait bounds the attempt to timeoutMs, so hosts
                    // that never answer cost only that long instead of a full connect timeout.
                    bool success = result.AsyncWaitHandle.WaitOne(timeoutMs);
                    if (!success)
                    {
                        client.Close();
                        return;
                    }

                    // EndConnect throws if the connection was refused or failed, and the outer
                    // catch then drops the host without calling onFound.
                    client.EndConnect(result);
                    // ResponseTimeMs covers only the connect; the name lookup below is not
                    // included.
                    sw.Stop();

                    string name = GuessPrinterName(ip);
                    DiscoveredPrinter printer = new DiscoveredPrinter
                    {
                        IpAddress = ip,
                        Port = port,
                        Name = name,
                        ResponseTimeMs = (int)sw.ElapsedMilliseconds
                    };

                    if (onFound != null)
                    {
                        onFound(printer);
                    }

                    client.Close();
                }
            }
            catch { }
        }

        private static string GuessPrinterName(string ip)
        {
            try
            {
                IPHostEntry entry = Dns.GetHostEntry(ip);
                if (entry != null && !string.IsNullOrEmpty(entry.HostName))
                {
                    return entry.HostName;
                }
            }
            catch { }
            return "Termal Printer (" + ip + ")";
        }

        /// <summary>
        /// Asosiy kassa kompyuterida fonda beacon xabarchisini ishga tushiradi (0.0.0.0:35350 UDP tinglaydi)
        /// </summary>
        public static void StartServerBeacon(int apiPort = 8088, string terminalId = "Kassa #1")
        {
            // Checking and setting _beaconRunning under the lock means a call made while a beacon
            // runs returns without starting a second thread.
            lock (_beaconLock)
            {
                if (_beaconRunning)
                    return;
                _beaconRunning = true;
                _beaconThread = new Thread(() =>
                {
                    try
                    {
                        var listener = new UdpClient(DiscoveryUdpPort);
                        lock (_beaconLock)
                        {
                            // Stop (yoki qayta Start) port ochilguncha chaqirilgan bo'lsa, portni band qilib qolmaymiz
                            if (!_beaconRunning || _beaconThread != Thread.CurrentThread) { listener.Close(); return; }
                            _beaconListener = listener;
                        }
                        _beaconListener.EnableBroadcast = true;

                        // Receive blocks until a datagram arrives, so clearing the flag alone does
                        // not end the loop; StopServerBeacon also closes the listener, which makes
                        // the pending Receive throw and drops into the finally block.
                        while (_beaconRunning)
                        {
                            IPEndPoint clientEp = new IPEndPoint(IPAddress.Any, 0);
                            byte[] requestBytes = _beaconListener.Receive(ref clientEp);
                            string request = Encoding.UTF8.GetString(requestBytes);

                            // Only an exact match of the request text gets an answer; any other
                            // datagram is ignored and the loop waits again.
                            if (request == DiscoveryRequestMessage)
                            {
                                // The IP and branch are read per request, so a changed network or
                                // Branch setting appears in the next reply without restarting the
                                // beacon.
                                string myIp = GetPrimaryLocalIp();
                                string branch = DatabaseService.GetSetting("Branch", "Asosiy filial");
                                string reply = FormatServerBeaconMessage(myIp, apiPort, terminalId, branch);
                                byte[] replyBytes = Encoding.UTF8.GetBytes(reply);
                                // The reply goes straight back to the sender's address and port,
                                // which is where the client's Receive is waiting.
                                _beaconListener.Send(replyBytes, replyBytes.Length, clientEp);
                            }
                        }
                    }
                    catch { }
                    finally
                    {
                        // Oqim tugadi (port band, mijoz xatosi yoki Stop): beaconni qayta ishga tushirish mumkin bo'lsin
                        lock (_beaconLock)
                        {
                            // After a Stop and a new Start, _beaconThread points to the new
                            // thread, so the old thread skips this and cannot clear the new
                            // beacon's flag or close its listener.
                            if (_beaconThread == Thread.CurrentThread)
                            {
                                _beaconRunning = false;
                                _beaconListener?.Close();
                                _beaconListener = null;
                            }
                        }
                    }
                });
                // As a background thread the beacon does not keep the process alive when the
                // application exits.
                _beaconThread.IsBackground = true;
                _beaconThread.Start();
            }
        }

        /// <summary>
        /// Beacon xabarchisini to'xtatadi
        /// </summary>
        public static void StopServerBeacon()
        {
            // Stop leaves _beaconThread set, so the beacon thread's finally still matches itself
            // and completes the cleanup; calling Stop with no beacon running only clears the flag.
            lock (_beaconLock)
            {
                _beaconRunning = false;
                try
                {
                    if (_beaconListener != null)
                    {
                        _beaconListener.Close();
                        _beaconListener = null;
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Klent oynalari yoki ofitsiant telefonlari asosiy kassani UDP broadcast orqali avtomatik aniqlaydi
        /// </summary>
        public static void DiscoverMainServerAsync(Action<string, int, string, string> onServerFound, Action onTimeout = null, int waitMs = 2500)
        {
            // Only the first datagram received is examined: a reply that fails to parse ends the
            // attempt just like a timeout, and onTimeout is called.
            ThreadPool.QueueUserWorkItem(state =>
            {
                UdpClient broadcastClient = null;
                try
                {
                    broadcastClient = new UdpClient();
                    broadcastClient.EnableBroadcast = true;
                    // With a receive timeout of waitMs, Receive throws instead of blocking forever
                    // when no server answers.
                    broadcastClient.Client.ReceiveTimeout = waitMs;

                    byte[] requestBytes = Encoding.UTF8.GetBytes(DiscoveryRequestMessage);
                    IPEndPoint broadcastEp = new IPEndPoint(IPAddress.Broadcast, DiscoveryUdpPort);
                    broadcastClient.Send(requestBytes, requestBytes.Length, broadcastEp);

                    IPEndPoint serverEp = new IPEndPoint(IPAddress.Any, 0);
                    byte[] replyBytes = broadcastClient.Receive(ref serverEp);
                    string reply = Encoding.UTF8.GetString(replyBytes);

                    string ip, branch, terminalName;
                    int port;
                    if (ParseServerBeaconMessage(reply, out ip, out port, out terminalName, out branch))
                    {
                        if (onServerFound != null)
                        {
                            onServerFound(ip, port, terminalName, branch);
                        }
                        // The return skips onTimeout; the finally block still closes the socket
                        // first.
                        return;
                    }
                }
                catch { }
                finally
                {
                    if (broadcastClient != null)
                    {
                        try { broadcastClient.Close(); } catch { }
                    }
                }

                // Reached after a receive timeout, any socket error or an unparseable reply.
                if (onTimeout != null)
                {
                    try { onTimeout(); }
                    catch { }
                }
            });
        }

        /// <summary>
        /// Sinxron ravishda tarmoqda boshqa server mavjud-mavjud emasligini tekshiradi (Asosiy yoki ikkilamchi kassani aniqlash uchun)
        /// </summary>
        public static bool CheckIfAnotherServerExists(string myIp, out string foundIp, out string foundTerminal, int waitMs = 1200)
        {
            // Both outputs stay empty strings unless a server other than myIp is found.
            foundIp = "";
            foundTerminal = "";
            UdpClient broadcastClient = null;
            try
            {
                broadcastClient = new UdpClient();
                broadcastClient.EnableBroadcast = true;
                broadcastClient.Client.ReceiveTimeout = waitMs;

                byte[] requestBytes = Encoding.UTF8.GetBytes(DiscoveryRequestMessage);
                IPEndPoint broadcastEp = new IPEndPoint(IPAddress.Broadcast, DiscoveryUdpPort);
                broadcastClient.Send(requestBytes, requestBytes.Length, broadcastEp);

                // Bir nechta javoblarni eshitish uchun takroran urinamiz (waitMs gacha)
                DateTime start = DateTime.Now;
                // Elapsed time is checked only between receives and each Receive can itself wait
                // up to waitMs, so with the default 1200 ms the call can run for about 2400 ms.
                while ((DateTime.Now - start).TotalMilliseconds < waitMs)
                {
                    try
                    {
                        IPEndPoint serverEp = new IPEndPoint(IPAddress.Any, 0);
                        byte[] replyBytes = broadcastClient.Receive(ref serverEp);
                        string reply = Encoding.UTF8.GetString(replyBytes);
                        string ip, branch, terminalName;
                        int port;
                        // Replies that fail to parse, or that carry this machine's or the loopback
                        // address, are skipped and listening continues, so a local beacon
                        // answering its own broadcast does not end the search.
                        if (ParseServerBeaconMessage(reply, out ip, out port, out terminalName, out branch))
                        {
                            // O'zimizni o'zimiz aniqlashning oldini olamiz
                            if (!string.IsNullOrEmpty(ip) && ip != myIp && ip != "127.0.0.1")
                            {
                                foundIp = ip;
                                foundTerminal = terminalName;
                                return true;
                            }
                        }
                    }
                    catch (SocketException)
                    {
                        // Timeout expired
                        break;
                    }
                }
            }
            catch { }
            finally
            {
                if (broadcastClient != null)
                {
                    try { broadcastClient.Close(); } catch { }
                }
            }
            return false;
        }

        /// <summary>
        /// Beacon xabar shablonini formatlaydi
        /// </summary>
        public static string FormatServerBeaconMessage(string ip, int port, string terminalName, string branch)
        {
            return string.Format("{0}{1}|{2}|{3}|{4}", DiscoveryResponsePrefix, ip ?? "127.0.0.1", port, terminalName ?? "Kassa #1", branch ?? "Filial");
        }

        /// <summary>
        /// Beacon xabarini o'qib, parchalarga ajratadi
        /// </summary>
        public static bool ParseServerBeaconMessage(string message, out string ip, out int port, out string terminalName, out string branch)
        {
            // Outputs get values first so every return path leaves them assigned.
            ip = "";
            port = 8088;
            terminalName = "";
            branch = "";

            if (string.IsNullOrEmpty(message) || !message.StartsWith(DiscoveryResponsePrefix))
                return false;

            string data = message.Substring(DiscoveryResponsePrefix.Length);
            string[] parts = data.Split('|');
            // Fewer than four fields fails and extra fields are ignored; if the port field is not
            // a number, TryParse sets port to 0 and the message still counts as valid.
            if (parts.Length >= 4)
            {
                ip = parts[0];
                int.TryParse(parts[1], out port);
                terminalName = parts[2];
                branch = parts[3];
                return true;
            }
            return false;
        }

        /// <summary>
        /// Mahalliy kompyuterning asosiy IPv4 manzilini (masalan, 192.168.1.100) olish
        /// </summary>
        public static string GetPrimaryLocalIp()
        {
            try
            {
                // Connecting a UDP socket sends no packet; it only makes the OS choose a route,
                // and the local endpoint then shows the address of the interface that would carry
                // traffic to that public address.
                using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.IP))
                {
                    socket.Connect("8.8.8.8", 65530);
                    IPEndPoint endPoint = socket.LocalEndPoint as IPEndPoint;
                    if (endPoint != null)
                    {
                        return endPoint.Address.ToString();
                    }
                }
            }
            catch { }

            // Marshrut yo'q (masalan, default gatewaysiz LAN): o'ylab topilgan emas, kompyuterning o'z IPv4 manzili
            try
            {
                // Takes the first non-loopback IPv4 address that the machine's host name resolves
                // to.
                foreach (IPAddress address in Dns.GetHostAddresses(Dns.GetHostName()))
                {
                    if (address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(address))
                        return address.ToString();
                }
            }
            catch { }
            // Returned when both lookups fail; CheckIfAnotherServerExists ignores replies carrying
            // this address.
            return "127.0.0.1";
        }
    }
}
