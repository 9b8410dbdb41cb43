/*
 * Tests that run in the phone's process across one restart. Phone.Start(restarts: 1) runs each
 * test twice on the same data folder, with Phase 0 first and then Phase 1. Phase 0 writes data and
 * returns; Phase 1 checks what the app did with that data when it booted again.
 */
using System;
using System.Linq;
using TelbeTra.Model;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace TelbeTra.Tests
{
    public class StartTests
    {
        [Fact]
        public void AFreshPhoneMigratesTheDatabaseOnceAndShowsTheLoginPage()
        {
            if (!Phone.Start(restarts: 1))
                return;
            Phone.WaitForPage("Login");
            // Single fails unless the migrations left exactly one system row, at version 2.
            var system = Phone.Rows<SystemModel>().Single();
            Assert.Equal(2, system.CurrentVersion);
            Assert.False(system.IsActivated);
            if (Phone.Phase == 0)
            {
                Assert.Equal(40, system.MaxSpeedKts);
                // The changed value is written and committed in Phase 0. If the second boot seeded
                // the row again, Phase 1 would read 40 instead of 30.
                system.MaxSpeedKts = 30;
                Phone.Do(() =>
                {
                    DbUtil.GetDb().Update(system);
                    // Commit is called so the change reaches the data folder before this process
                    // exits.
                    DbUtil.GetDb().Commit();
                });
                return;
            }
            // The second start runs the migrations again and changes nothing.
            Assert.Equal(30, system.MaxSpeedKts);
        }

        [Fact]
        public void AnActivatedPhoneRestartsOnTheMainPageAndPurgesOldPostedPositions()
        {
            if (!Phone.Start(restarts: 1))
                return;
            if (Phone.Phase == 0)
            {
                Phone.LogIn();
                Phone.Do(() =>
                {
                    var db = DbUtil.GetDb();
                    var old = DateTime.Now.AddDays(-3);
                    // Three rows: old and posted, old and unposted, new and posted. Phase 1
                    // expects only 2 and 3, so only posted rows older than the cutoff are purged,
                    // and an unposted row is kept whatever its age.
                    db.Insert(new PositionModel { Latitude = 1, CreatedTime = old, PostedTime = old });
                    db.Insert(new PositionModel { Latitude = 2, CreatedTime = old });
                    db.Insert(new PositionModel { Latitude = 3, CreatedTime = DateTime.Now, PostedTime = DateTime.Now });
                });
                return;
            }
            Phone.WaitForPage("DalleNo");
            // The Map toolbar item is expected on the main page.
            Assert.Contains("Map", Phone.Get(() => Touchscreen.ToolbarItems.Select(t => t.Text).ToArray()));
            // Phase 1 never logs in, so the key in Api must have been loaded from the stored
            // system row.
            Assert.Equal(Phone.Rows<SystemModel>().Single().ActivationKey, WebService.Api.ActivationKey);
            Assert.Equal(new double[] { 2, 3 }, Phone.Rows<PositionModel>().Select(p => p.Latitude).OrderBy(l => l));
        }
    }
}
