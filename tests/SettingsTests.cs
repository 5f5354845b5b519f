/*
 * Checks riflegun.readSettings against an ini file written two folders above the mod's DLL. It
 * confirms that the values reach the static fields of riflegun, shootTogether, dvMissionLogic and
 * helper, and that the additions and floors are applied. It also checks the defaults for a missing
 * file or key, and a reload of the file from a running mission on Numpad6.
 */
using System.Globalization;
using System.Linq;
using TaleWorlds.Core;
using TaleWorlds.InputSystem;
using TaleWorlds.MountAndBlade;
using Xunit;

namespace gunmod.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void ReadSettingsReadsTheFileAddsTwoSecondsAndAppliesTheFloors()
        {
            // Reload times gain 2 seconds and go no lower than 2: 20 gives 22, 1 gives 3, and both
            // 0 and -5 give 2. The volley share of 1.5 is cut to 0.9, and the forced-fire time of
            // 0.2 is raised to 1. The same key in the last two sections sets two different flags,
            // so the sections are told apart.
            Settings.Write("[装弹时间]\n三眼神铳=20\n步枪 = -5\n双管步枪=1\n简易火铳=0\n[特效]\n烟雾尺寸=2\n使用模型=false\n" +
                "[齐射]\n齐射比例=1.5\n强制开火时长=0.2\n[穿盾]\n伤害比例=0.8\n[自动恢复]\n强制慢动作体力=0.4\n开启=true\n[部队]\n火枪手比例=0.2\n开启=true\n");
            CultureInfo culture = CultureInfo.CurrentCulture;
            // A German culture writes decimals with a comma. The values still come out as 0.8, 0.4
            // and 0.2, so the parsing does not follow the current culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            riflegun.readSettings();
            CultureInfo.CurrentCulture = culture;
            Assert.Equal(22f, Settings.Private<float>("Hreloadtime"));
            Assert.Equal(2f, Settings.Private<float>("Greloadtime"));
            Assert.Equal(3f, Settings.Private<float>("Breloadtime"));
            Assert.Equal(2f, Settings.Private<float>("Sreloadtime"));
            Assert.Equal(2, Settings.Private<int>("scaleSmoke"));
            Assert.False(riflegun.usingmesh);
            Assert.Equal(0.9f, shootTogether.rate);
            Assert.Equal(1f, shootTogether.fireTime);
            Assert.Equal(0.8f, dvMissionLogic.rate);
            Assert.Equal(0.4f, dvMissionLogic.slowmotionHp);
            Assert.Equal(0.2f, helper.rate);
            Assert.True(dvMissionLogic.usingSlowmotion);
            Assert.True(helper.usingreplace);
        }

        [Fact]
        public void ReadSettingsGivesTheDefaultsForAMissingFileOrKey()
        {
            // Only some keys are present. The rifle time given as 3 becomes 5, the missing time
            // falls back to 18, and a negative damage share falls back to 0.3.
            Settings.Write("[装弹时间]\n步枪=3\n[穿盾]\n伤害比例=-1\n");
            riflegun.readSettings();
            Assert.Equal(5f, Settings.Private<float>("Greloadtime"));
            Assert.Equal(18f, Settings.Private<float>("Hreloadtime"));
            Assert.Equal(0.3f, dvMissionLogic.rate);
            // With no file at all, every field takes its default.
            Settings.Remove();
            riflegun.readSettings();
            Assert.Equal(11f, Settings.Private<float>("Greloadtime"));
            Assert.Equal(14f, Settings.Private<float>("Breloadtime"));
            Assert.Equal(12f, Settings.Private<float>("Sreloadtime"));
            Assert.Equal(6, Settings.Private<int>("scaleSmoke"));
            Assert.True(riflegun.usingmesh);
            Assert.Equal(0.9f, shootTogether.rate);
            Assert.Equal(4.5f, shootTogether.fireTime);
            Assert.Equal(0.5f, dvMissionLogic.slowmotionHp);
            Assert.Equal(0.3f, helper.rate);
            Assert.False(dvMissionLogic.usingSlowmotion);
            Assert.False(helper.usingreplace);
        }

        [Fact]
        public void Numpad6InAMissionReloadsTheFile()
        {
            // The mission is marked as loaded before the key press. The file is written only after
            // the mission opens, so the value 7 can only come from the reload.
            Battle.Open().IsLoadingFinished = true;
            Settings.Write("[齐射]\n强制开火时长=7\n");
            GameHost.PressKey(InputKey.Numpad6);
            Assert.Equal("加载配置文件", InformationManager.Messages.Last());
            Assert.Equal(7f, shootTogether.fireTime);
        }
    }
}
