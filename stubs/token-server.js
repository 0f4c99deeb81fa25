/*
 * Stand-in for the Microsoft Entra sign-in service, for runs on this machine only: a small
 * HTTPS token endpoint on 127.0.0.1 that Azure.Identity reaches through AZURE_AUTHORITY_HOST.
 * It answers the library's instance discovery and OpenID metadata requests, and its client
 * credentials token request, where it accepts only the tenant, client id and secret it was
 * started with. The token is a JWT whose issuer, audience and times come from the request and
 * the clock, signed with a key made at start; Azurite's basic OAuth check accepts it.
 * Usage: node token-server.js PORT CERT KEY TENANT CLIENTID SECRET
 */
const https = require("https");
const fs = require("fs");
const crypto = require("crypto");

const [port, certFile, keyFile, tenant, clientId, secret] = process.argv.slice(2);
const signingKey = crypto.randomBytes(32);

function base64url(value) {
  return Buffer.from(value).toString("base64url");
}

function makeToken(scope) {
  const now = Math.floor(Date.now() / 1000);
  const audience = scope.split(" ")[0].replace(/\/\.default$/, "");
  const header = base64url(JSON.stringify({ alg: "HS256", typ: "JWT" }));
  const payload = base64url(JSON.stringify({
    aud: audience,
    iss: "https://sts.windows.net/" + tenant + "/",
    iat: now,
    nbf: now - 60,
    exp: now + 3600,
    appid: clientId,
    tid: tenant,
    oid: crypto.randomUUID(),
  }));
  const signature = crypto.createHmac("sha256", signingKey).update(header + "." + payload).digest("base64url");
  return header + "." + payload + "." + signature;
}

function send(res, status, body) {
  res.writeHead(status, { "Content-Type": "application/json" });
  res.end(JSON.stringify(body));
}

https.createServer({ cert: fs.readFileSync(certFile), key: fs.readFileSync(keyFile) }, (req, res) => {
  const host = "https://" + req.headers.host;
  const url = new URL(req.url, host);
  const parts = url.pathname.split("/").filter(Boolean);
  if (req.method === "GET" && url.pathname === "/common/discovery/instance") {
    const requested = new URL(url.searchParams.get("authorization_endpoint") || host + "/" + tenant);
    const requestedTenant = requested.pathname.split("/").filter(Boolean)[0] || tenant;
    return send(res, 200, {
      "api-version": "1.1",
      tenant_discovery_endpoint: host + "/" + requestedTenant + "/v2.0/.well-known/openid-configuration",
      metadata: [{ preferred_network: req.headers.host, preferred_cache: req.headers.host, aliases: [req.headers.host] }],
    });
  }
  if (req.method === "GET" && parts.slice(1).join("/") === "v2.0/.well-known/openid-configuration") {
    return send(res, 200, {
      issuer: host + "/" + parts[0] + "/v2.0",
      authorization_endpoint: host + "/" + parts[0] + "/oauth2/v2.0/authorize",
      token_endpoint: host + "/" + parts[0] + "/oauth2/v2.0/token",
      jwks_uri: host + "/" + parts[0] + "/discovery/v2.0/keys",
      response_types_supported: ["code", "token"],
    });
  }
  if (req.method === "POST" && parts.slice(1).join("/") === "oauth2/v2.0/token") {
    let body = "";
    req.on("data", (chunk) => (body += chunk));
    req.on("end", () => {
      const form = new URLSearchParams(body);
      if (parts[0] !== tenant) {
        return send(res, 400, { error: "invalid_request", error_description: "Tenant '" + parts[0] + "' not found." });
      }
      if (form.get("grant_type") !== "client_credentials" || form.get("client_id") !== clientId || form.get("client_secret") !== secret) {
        return send(res, 401, { error: "invalid_client", error_description: "Invalid client id or secret." });
      }
      send(res, 200, { token_type: "Bearer", expires_in: 3600, ext_expires_in: 3600, access_token: makeToken(form.get("scope") || "") });
    });
    return;
  }
  send(res, 404, { error: "not_found", error_description: req.method + " " + url.pathname });
}).listen(Number(port), "127.0.0.1");
