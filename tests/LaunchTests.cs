using System.Linq;
using PaperPlaneTools;
using Snow.Main;
using Snow.User;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.Play;

namespace Tests
{
    public class LaunchTests
    {
        [Fact]
        public void FirstRunSignsInWithPrepareAndLoginThenLaterRunsBegin()
        {
            var server = Launch(language: SystemLanguage.Korean);
            Assert.Equal(1, Host.SceneIndex);
            Assert.Equal(new[] { "member/prepare", "member/login" }, Paths(server).Take(2));
            string token = UserDataManager.Instance._userData.reqToken;
            Assert.False(string.IsNullOrEmpty(token));
            Assert.False(UserDataManager.Instance.isFirstLogin());

            Launch(sameData: true, server: server);
            var begin = server.Received.Last(r => r.path.StartsWith("member/"));
            Assert.Equal("member/begin", begin.path);
            Assert.Contains("reqToken=" + token, begin.cookies);
            Assert.Equal(3, server.Received.Count(r => r.path.StartsWith("member/")));
        }
    }
}
