#!/usr/bin/env bash
# Starts what the jobs talk to, as root; can be run again:
# Redis on 127.0.0.1:6379 and the WeChat Work API stand-in (stubs/WeixinWorkApi) on 127.0.0.1:443.
set -e
cd "$(dirname "$0")"
run=.run
mkdir -p $run

if ! command -v redis-server >/dev/null; then
  apt-get update -qq && apt-get install -y -qq redis-server >/dev/null
fi
redis-cli ping >/dev/null 2>&1 || redis-server --bind 127.0.0.1 --port 6379 --save '' --appendonly no --daemonize yes >/dev/null

# The services call https://qyapi.weixin.qq.com: a trusted self-signed certificate for that name and
# a line in /etc/hosts point them at this machine.
if [ ! -f $run/api.crt ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=qyapi.weixin.qq.com \
    -addext subjectAltName=DNS:qyapi.weixin.qq.com -keyout $run/api.key -out $run/api.crt 2>/dev/null
fi
if ! cmp -s $run/api.crt /usr/local/share/ca-certificates/qyapi.weixin.qq.com.crt; then
  cp $run/api.crt /usr/local/share/ca-certificates/qyapi.weixin.qq.com.crt
  update-ca-certificates >/dev/null 2>&1
fi
grep -q ' qyapi.weixin.qq.com' /etc/hosts || echo '127.0.0.1 qyapi.weixin.qq.com' >> /etc/hosts

answers() { curl -s -o /dev/null -X POST --max-time 2 https://qyapi.weixin.qq.com/cgi-bin/gettoken; }
if ! answers; then
  pkill -f WeixinWorkApi.dll || true
  dotnet build WeixinWorkApi -c Release -o $run/api -v q -nologo >/dev/null
  read -r corpid corpsecret < <(python3 -c 'import json; c = json.load(open("../src/config/WeiXinWork.json")); print(c["corpid"], c["corpsecret"])')
  nohup dotnet $run/api/WeixinWorkApi.dll --urls https://127.0.0.1:443 \
    --Kestrel:Certificates:Default:Path=$run/api.crt --Kestrel:Certificates:Default:KeyPath=$run/api.key \
    --Corp:Id="$corpid" --Corp:Secret="$corpsecret" --Logging:LogLevel:Default=Warning \
    </dev/null >$run/api.log 2>&1 &
  # Tokens cached in Redis belong to the old instance.
  redis-cli flushall >/dev/null
  for i in $(seq 60); do answers && break; sleep 1; done
  answers || { cat $run/api.log; exit 1; }
fi
echo "Redis on 127.0.0.1:6379; API stand-in on https://qyapi.weixin.qq.com (log: stubs/$run/api.log)"
