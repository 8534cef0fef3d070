using System.Collections;
using Jayrock.Json.Conversion;
using MelbeTix;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The rules that need no server.
public class Rules {
	[Fact]
	public void SetNumberLogicCombinesWithTheStoredNumber() {
		UserData data = new UserData((IDictionary) JsonConvert.Import("{\"coins\": 5}"));
		// Trace: 5 + 3 = 8. Then 4 does not beat 8, 6 is smaller so it gives 6, 9 is bigger so it
		// gives 9, and 7 is smaller so it gives 7.
		data.SetInt("coins", 3, UserData.SetNumberLogic.ADD);
		Assert.Equal(8, data.GetInt("coins"));
		data.SetInt("coins", 4, UserData.SetNumberLogic.REPLACE_IF_BIGGER);
		data.SetInt("coins", 6, UserData.SetNumberLogic.REPLACE_IF_SMALLER);
		Assert.Equal(6, data.GetInt("coins"));
		data.SetInt("coins", 9, UserData.SetNumberLogic.REPLACE_IF_BIGGER);
		data.SetInt("coins", 7, UserData.SetNumberLogic.REPLACE_IF_SMALLER);
		Assert.Equal(7, data.GetInt("coins"));
		// Without a logic argument the value is replaced outright.
		data.SetInt("coins", 2);
		Assert.Equal(2, data.GetInt("coins"));
		// A missing key compares as 0, so -5 is not bigger and nothing is stored.
		data.SetInt("lives", -5, UserData.SetNumberLogic.REPLACE_IF_BIGGER);
		Assert.False(data.HasKey("lives"));

		// ADD on a missing key starts from 0: 1.5 + 1 = 2.5. Then 0.5 is smaller so it is kept,
		// and 0.25 is not bigger.
		data.SetFloat("time", 1.5f, UserData.SetNumberLogic.ADD);
		data.SetFloat("time", 1f, UserData.SetNumberLogic.ADD);
		Assert.Equal(2.5f, data.GetFloat("time"));
		data.SetFloat("time", 0.5f, UserData.SetNumberLogic.REPLACE_IF_SMALLER);
		data.SetFloat("time", 0.25f, UserData.SetNumberLogic.REPLACE_IF_BIGGER);
		Assert.Equal(0.5f, data.GetFloat("time"));
		data.SetFloat("time", 3f);
		Assert.Equal(3f, data.GetFloat("time"));
	}

	[Fact]
	public void GettersGiveTheDefaultForAMissingValueOrAnotherType() {
		UserData data = new UserData((IDictionary) JsonConvert.Import("{\"n\": 7, \"s\": \"7\", \"half\": 7.5, \"flag\": true, \"one\": 1}"));
		Assert.Equal(7, data.GetInt("n"));
		// A numeric string is parsed as an int.
		Assert.Equal(7, data.GetInt("s"));
		// A double is not truncated; the default -1 comes back instead.
		Assert.Equal(-1, data.GetInt("half", -1));
		Assert.Equal(0, data.GetInt("missing"));
		Assert.Equal(7.5f, data.GetFloat("half"));
		// A bool gives the float default, not 1.
		Assert.Equal(2f, data.GetFloat("flag", 2f));
		Assert.Equal(0f, data.GetFloat("missing"));
		Assert.True(data.GetBool("flag"));
		Assert.True(data.GetBool("one", true));
		Assert.False(data.GetBool("missing"));
		Assert.Equal("7", data.GetString("s"));
		Assert.Equal("", data.GetString("missing"));
		Assert.Equal("none", data.GetString("missing", "none"));
	}

	[Fact]
	public void ParseReadsASuccessAFailureAndRefusesText() {
		MuseResponse ok = MuseResponse.Parse("{\"success\": true, \"errorCode\": \"\", \"result\": {\"ids\": [1, 2]}}");
		Assert.True(ok.Success);
		Assert.Equal(2, ((IList) ok.getResultAsDictionary()["ids"]).Count);
		MuseResponse failed = MuseResponse.Parse("{\"success\": false, \"errorCode\": \"NOT_LOGGED_IN\", \"errorMessage\": \"Sign in first.\"}");
		Assert.False(failed.Success);
		Assert.Equal("NOT_LOGGED_IN", failed.ErrorCode);
		Assert.Equal("Sign in first.", failed.ErrorMessage);
		Assert.Null(failed.Result);
		// Text that is not JSON gives null rather than an exception.
		Assert.Null(MuseResponse.Parse("<html>Bad gateway</html>"));
	}

	[Fact]
	public void LanguageFallsBackToEnglish() {
		UserSetting setting = new UserSetting();
		Assert.Equal(CommonLanguage.English, setting.Language);
		setting.Language = CommonLanguage.Korean;
		Assert.Equal(CommonLanguage.Korean, setting.Language);
		// An undefined enum value reads back as English.
		setting.Language = (CommonLanguage) 42;
		Assert.Equal(CommonLanguage.English, setting.Language);
	}
}
