using BMS_Upgrade;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace BMSUpgrade.Tests
{
    public class FrmMainTests
    {
        private static T Field<T>(FrmMain form, string name)
        {
            return (T)typeof(FrmMain).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        private static void AssertShown(FrmMain form, bool upgradeAndCheck, bool log)
        {
            Assert.Equal(upgradeAndCheck, Field<Button>(form, "btnUpdate").Visible);
            Assert.Equal(upgradeAndCheck, Field<Button>(form, "btnOpen").Visible);
            Assert.Equal(log, Field<ListBox>(form, "lstbxMsg").Visible);
            Assert.Equal(log, Field<Button>(form, "btnExport").Visible);
        }

        [Fact]
        public void Password_levels_show_and_hide_upgrade_check_and_log()
        {
            UiThread.Run(() =>
            {
                using (var form = new FrmMain())
                {
                    form.Show();
                    TextBox password = Field<TextBox>(form, "txtPwd");
                    AssertShown(form, false, false);

                    password.Text = "<custom-password>";
                    AssertShown(form, true, false);

                    password.Text = "wrong";
                    AssertShown(form, false, false);

                    // Trimmed and lower-cased before the comparison.
                    password.Text = " <ADMIN-PASSWORD> ";
                    AssertShown(form, true, true);

                    Field<Button>(form, "btnPwdClear").PerformClick();
                    AssertShown(form, false, false);
                    form.Hide();
                }
            });
        }
    }
}
