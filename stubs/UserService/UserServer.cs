/*
 * Stands in for the add-in's web API (sign-in/user service), which is not rebuilt here.
 * A tiny HTTP server on 127.0.0.1: GET /api/users/me with "Authorization: Bearer <token>" for
 * the token it was given answers 200 with {"name":..,"email":..} of the user it was given;
 * a missing or other token gets 401, any other path 404. Each request is printed on one line.
 */
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace UserService
{
    public class UserServer
    {
        private readonly string _token;
        private readonly string _userJson;
        private HttpListener _listener;

        /// <summary>Port 0 picks a free loopback port when Start is called.</summary>
        public UserServer(int port, string token, string name, string email)
        {
            Port = port;
            _token = token;
            _userJson = JsonConvert.SerializeObject(new { name = name, email = email });
        }

        public int Port { get; private set; }

        public string BaseAddress => "http://127.0.0.1:" + Port + "/";

        /// <summary>Number of requests answered so far, whatever the path or status.</summary>
        public int RequestCount => _requestCount;
        private int _requestCount;

        public void Start()
        {
            if (Port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                Port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }

            _listener = new HttpListener();
            _listener.Prefixes.Add(BaseAddress);
            _listener.Start();
            new Thread(Serve) { IsBackground = true, Name = "UserServer" }.Start();
        }

        public void Stop()
        {
            _listener?.Close();
            _listener = null;
        }

        private void Serve()
        {
            var listener = _listener;
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return; // Stop closed the listener
                }
                Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            string body = "";

            if (request.HttpMethod != "GET" || request.Url.AbsolutePath != "/api/users/me")
            {
                response.StatusCode = 404;
            }
            else if (request.Headers["Authorization"] != "Bearer " + _token)
            {
                response.StatusCode = 401;
            }
            else
            {
                response.StatusCode = 200;
                response.ContentType = "application/json";
                body = _userJson;
            }

            Interlocked.Increment(ref _requestCount);
            Console.WriteLine("UserService: " + request.HttpMethod + " " + request.Url.AbsolutePath + " -> " + response.StatusCode);

            var bytes = Encoding.UTF8.GetBytes(body);
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }
    }
}
