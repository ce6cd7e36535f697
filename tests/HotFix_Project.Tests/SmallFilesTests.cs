/*
 * Xunit tests that host small hot-fix scripts on the HostTest engine: the colour helpers, the
 * order panel's submit, and the Test script's message echo, key-triggered image load and
 * countdown. Each test builds its script with Host, advances the engine with Engine.Step or
 * Engine.Run, and asserts on component state or on the engine log.
 */
using System.IO;
using com.ootii.Messages;
using Main_UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SmallFilesTests : HostTest
{
    [Fact]
    public void ColourHelpersApplyTheDefaultColoursAtStart()
    {
        // Each helper is hosted on an object that already carries the matching UI component, so it
        // has a target when it starts; the component is then read back for the asserts.
        var text = Host<ChangeTextColor>(m => m.gameObject.AddComponent<Text>()).BaseMono.GetComponent<Text>();
        var image = Host<ChangeImageColor>(m => m.gameObject.AddComponent<Image>()).BaseMono.GetComponent<Image>();
        var button = Host<ChangeButtonColor>(m => m.gameObject.AddComponent<Button>()).BaseMono.GetComponent<Button>();
        Image listed = new GameObject("img").AddComponent<Image>();
        Text listedText = new GameObject("txt").AddComponent<Text>();
        Button listedButton = new GameObject("btn").AddComponent<Button>();
        // ChangeUIDefaultColor gets one list per slot (images, texts, buttons), each pointing at
        // an object created outside any hosted script.
        Host<ChangeUIDefaultColor>(m =>
        {
            m.ExtralDatas[0].Info = new[] { new ExtralData { Target = listed.transform } };
            m.ExtralDatas[1].Info = new[] { new ExtralData { Target = listedText.transform } };
            m.ExtralDatas[2].Info = new[] { new ExtralData { Target = listedButton.transform } };
        });
        // Before the first step the Text is still white, which shows the colour is applied when
        // the script starts and not when it is hosted.
        Assert.Equal(Color.white, text.color);
        Engine.Step();
        Assert.Equal(mStaticData.DefaultTextColor, text.color);
        Assert.Equal(mStaticData.DefaultImageColor, image.color);
        Assert.Equal(mStaticData.DefaultButtonColorBlock, button.colors);
        Assert.Equal(mStaticData.DefaultImageColor, listed.color);
        Assert.Equal(mStaticData.DefaultTextColor, listedText.color);
        Assert.Equal(mStaticData.DefaultButtonColorBlock, listedButton.colors);
    }

    [Fact]
    public void OrderPanelSubmitClicksItsButton()
    {
        var p = Host<HotFix_Project.OrderPanel>();
        int clicks = 0;
        // Counting the clicks of the button in slot 1 shows that submitting the field in slot 0
        // presses it.
        ED<Button>(p, 1).onClick.AddListener(() => clicks++);
        Engine.Step();
        ED<InputField>(p, 0).onSubmit.Invoke("order 1");
        Assert.Equal(1, clicks);
    }

    [Fact]
    public void TestEchoesSdkMessagesAsJson()
    {
        Host<HotFix_Project.Test>();
        Engine.Step();
        // With a delay of zero the message goes out at once; the expected log is the label
        // followed by the message as JSON, and the expected text ends after the Data field.
        MessageDispatcher.SendMessage(null, "testmessagekey", "hello", 0f);
        Assert.True(Logged("接收消息{\"Type\":\"testmessagekey\",\"Sender\":null,\"Recipient\":null,\"Data\":\"hello\""));
    }

    [Fact]
    public void TestKeyVLoadsTheImageAndCountsDown()
    {
        // The scaffold names a Windows path; here it is a file of that name in the working folder.
        var png = new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R', 0, 0, 0, 40, 0, 0, 0, 30 };
        // The file has to exist before V is pressed, since the Test script loads it on that key.
        File.WriteAllBytes(@"C:\Users\Administrator\Pictures\exhibition.png", png);
        Host<HotFix_Project.Test>();
        Engine.Step();
        Engine.PressKey(KeyCode.V);
        Engine.Step();
        Assert.Equal(40, GameObject.Find("IMAGE").GetComponent<RawImage>().texture.width);
        Assert.True(Logged("测试发送消息"));
        // At 9.5 s only the first countdown log is there; the plain countdown log appears only
        // after one more second.
        Engine.Run(9.5f);
        Assert.True(Logged("倒计时结束1"));
        Assert.DoesNotContain("倒计时结束", Engine.Log);
        Engine.Run(1f);
        Assert.Contains("倒计时结束", Engine.Log);
    }
}
