/*
 * Runs one WeChat Work task named by the first command-line argument. It wires the services by
 * hand: a console logger factory and one Redis cache on localhost:6379 go to the token service,
 * and the message service also gets that token service. The remaining arguments fill the request
 * models. A result is printed as JSON with exit code 0, while an unknown or missing task name or
 * too few arguments prints the usage text and returns 1.
 */
using Microsoft.Extensions.Logging;
using NormeLor.Frame.Core.Common.Helper;
using NormeLor.Service.Plugin.Caches;
using NormeLor.Service.Plugin.WeiXin.Work.Implementation;
using NormeLor.Service.Plugin.WeiXin.Work.Model;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace NormeLor.Service.Plugin.WeiXin.Work.Example
{
    /// <summary>
    /// 示例：代替宿主创建服务，运行命令行所指的一个任务，并以 JSON 打印结果
    /// </summary>
    public class Program
    {
        private const string Usage = @"token
token-cached
ticket
agent-ticket
jssdk URL API,API…
agent-jssdk URL API,API…
create NAME OWNER USER,USER… [CHATID]
update CHATID NAME ADD,USERS DEL,USERS
send-text CHATID TEXT
send-card CHATID TITLE DESCRIPTION URL [BUTTON]
send-json JSON";

        public static async Task<int> Main(string[] args)
        {
            // The host's content root, where config/WeiXinWork.json is copied.
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            using ILoggerFactory loggerFactory = LoggerFactory.Create(builder => builder.AddConsole());
            IRedisCachesService redisCachesService = new RedisCachesService("localhost:6379");
            IWorkTokenService workTokenService = new WorkTokenService(loggerFactory, redisCachesService);
            IWorkMessageService workMessageService = new WorkMessageService(loggerFactory, redisCachesService, workTokenService);
            // Returns null past the end of args, so optional positions such as the chatid of
            // create can be left out; required positions index args directly and throw
            // IndexOutOfRangeException, which leads to the usage text.
            string Arg(int index) => args.Length > index ? args[index] : null;
            try
            {
                // Lists are split on commas without trimming, so "zhangsan, lisi" gives the
                // members zhangsan and " lisi" with a leading space.
                object result = Arg(0) switch
                {
                    "token" => workTokenService.ShowAccessToken(),
                    "token-cached" => await workTokenService.ShowAccessTokenRedisAsync(),
                    "ticket" => await workTokenService.ShowJsapiTicketAsync(""),
                    "agent-ticket" => await workTokenService.ShowJsapiAgentTicketAsync(""),
                    "jssdk" => await workTokenService.ShowWxWorkJsSdkAsync(args[1], args[2].Split(','), ""),
                    "agent-jssdk" => await workTokenService.ShowWxWorkJsAgentSdkAsync(args[1], args[2].Split(','), ""),
                    "create" => await workMessageService.AppchatCreateAsync("", new WxWorkMessageAppchat { name = args[1], owner = args[2], userlist = args[3].Split(',').ToList(), chatid = Arg(4) }),
                    "update" => await workMessageService.AppchatUpdateAsync("", new WxWorkMessageAppchatUpdate { chatid = args[1], name = args[2], add_user_list = args[3].Split(',').ToList(), del_user_list = args[4].Split(',').ToList() }),
                    "send-text" => await workMessageService.AppchatSentMessageAsync("", new WxWorkMessageAppchatTextMessage { chatid = args[1], content = args[2] }),
                    "send-card" => await workMessageService.AppchatSentMessageAsync("", new WxWorkMessageAppchatCardMessage { chatid = args[1], title = args[2], description = args[3], url = args[4], btntxt = Arg(5) }),
                    "send-json" => await workMessageService.AppchatSentMessageAsync("", args[1]),
                    _ => null
                };
                if (result != null)
                {
                    Console.WriteLine(StringHelper.Serialize(result));
                    return 0;
                }
            }
            catch (IndexOutOfRangeException)
            {
            }
            // Reached whenever nothing was printed above; any exception other than
            // IndexOutOfRangeException is not caught and ends Main.
            Console.WriteLine(Usage);
            return 1;
        }
    }
}
