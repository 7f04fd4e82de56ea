// Makes a blob container in azurite (the local stand-in for Azure Blob storage) unless it exists:
// node container.js ENDPOINT ACCOUNT KEY CONTAINER, ENDPOINT path style (http://127.0.0.1:10000/ACCOUNT).
// The request is signed with the account key (Shared Key), as azurite requires.
const http = require("http");
const crypto = require("crypto");
const [endpoint, account, key, container] = process.argv.slice(2);
const url = new URL(endpoint.replace(/\/$/, "") + "/" + container + "?restype=container");
const headers = { "x-ms-date": new Date().toUTCString(), "x-ms-version": "2019-02-02", "Content-Length": "0" };
const toSign = ["PUT", "", "", "", "", "", "", "", "", "", "", "",
    "x-ms-date:" + headers["x-ms-date"], "x-ms-version:" + headers["x-ms-version"],
    "/" + account + url.pathname + "\nrestype:container"].join("\n");
headers.Authorization = "SharedKey " + account + ":" +
    crypto.createHmac("sha256", Buffer.from(key, "base64")).update(toSign, "utf8").digest("base64");
http.request(url, { method: "PUT", headers }, res => {
    process.exit(res.statusCode === 201 || res.statusCode === 409 ? 0 : (console.error("container " + container + ": " + res.statusCode), 1));
}).on("error", e => { console.error(e.message); process.exit(1); }).end();
