// Stand-in for the product's web services (a server that can't be had): the socket.io push.
// node server.js PORT BASE_URL - listens on 127.0.0.1:PORT; asks BASE_URL + "socket/channel"
// whether a user or device channel may be joined; emits "time" on connect and every 5 s; each
// line on stdin, {"room", "event", "data"}, is emitted to that room (with "binary": true, as the
// bytes of data's JSON).
const { Server } = require('socket.io');
const readline = require('readline');

const [port, baseUrl] = process.argv.slice(2);
const httpServer = require('http').createServer();
const io = new Server(httpServer);

async function confirm(socket, request, confirmEvent, values) {
  let reply;
  try {
    const response = await fetch(baseUrl + 'socket/channel', {
      method: 'POST',
      headers: { 'Content-Type': 'application/json' },
      body: JSON.stringify(values),
    });
    reply = await response.json();
  } catch (e) {
    reply = { Status: 'error', ErrorMessage: String(e) };
  }
  if (reply.Status === 'success') {
    socket.join(reply.Room);
  }
  console.log(`${request}: ${reply.Status} ${reply.Room || reply.ErrorMessage}`);
  socket.emit(confirmEvent, { Token: reply.Token || null, Status: reply.Status, ErrorMessage: reply.ErrorMessage || null });
}

io.on('connection', (socket) => {
  socket.emit('time', new Date().toISOString());
  socket.on('UserChannelConnectRequest', (data) =>
    confirm(socket, 'UserChannelConnectRequest', 'UserChannelConnectConfirm', { SessionToken: data && data.SessionToken }));
  socket.on('DeviceChannelConnectRequest', (data) =>
    confirm(socket, 'DeviceChannelConnectRequest', 'DeviceChannelConnectConfirm', { SessionToken: data && data.SessionToken, Token: data && data.Token }));
});

setInterval(() => io.emit('time', new Date().toISOString()), 5000);

readline.createInterface({ input: process.stdin }).on('line', (line) => {
  const message = JSON.parse(line);
  io.to(message.room).emit(message.event, message.binary ? Buffer.from(JSON.stringify(message.data)) : message.data);
}).on('close', () => process.exit(0));

httpServer.listen(Number(port), '127.0.0.1', () => console.log(`socket.io listening on 127.0.0.1:${port}`));
