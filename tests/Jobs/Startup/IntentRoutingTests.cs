/*
 * Checks AndroidIntentHelper's two classifiers against three hand-built intents: a title plus the
 * Shove_HasData marker, a title only, and a plain main-action intent.
 */
using Android.Content;
using GalveTor.Droid.Services;
using Xunit;

namespace GalveTor.Tests.Jobs.Startup
{
    // The head's intent routing: a push intent is marked by Shove_HasData, a local notification by a title.
    public class IntentRoutingTests
    {
        [Fact]
        public void PushMarkerWinsOverTitle_TitleAloneIsLocal_PlainIntentIsNeither()
        {
            var push = new Intent(); push.PutExtra("Shove_HasData", "1"); push.PutExtra("title", "T");
            var local = new Intent(); local.PutExtra("title", "T");
            var plain = new Intent(Intent.ActionMain);
            Assert.True(AndroidIntentHelper.isShovePush(push));
            Assert.False(AndroidIntentHelper.isShovePush(local));
            Assert.True(AndroidIntentHelper.isLocalNotification(local));
            // A null intent is passed only to isLocalNotification, which must return false.
            Assert.False(AndroidIntentHelper.isShovePush(plain) || AndroidIntentHelper.isLocalNotification(plain) || AndroidIntentHelper.isLocalNotification(null));
        }
    }
}
