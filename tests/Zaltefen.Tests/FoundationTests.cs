/*
 * Tests of the native foundation helpers: string conversion between CLR strings and SQString, the
 * linked list, the dictionary, path splitting, the console logger and rect conversion. Native
 * objects are reached through Module1 calls and unsafe pointers.
 */
using System;
using System.IO;
using Xunit;
using Zaltefen;

public class FoundationTests : IsolatedTest
{
    [Fact]
    public void RunsAsA32BitProcess()
    {
        // Pointers are 4 bytes only in a 32-bit process.
        Assert.Equal(4, IntPtr.Size);
    }

    [Fact]
    public unsafe void NonAsciiStringRoundTripsThroughUtf8()
    {
        const string text = "Wohnzimmer – Fernseh 📺 ü";
        _SQString* native = CLRConverters.CLRStringToSQString(text);
        // Length is counted in UTF-8 bytes rather than characters: the en dash takes 3 bytes and
        // the emoji 4, so it differs from text.Length.
        Assert.Equal((uint)System.Text.Encoding.UTF8.GetByteCount(text), Module1.SQStringGetLength(native));
        Assert.Equal(text, CLRConverters.SQStringToCLRString(native));
        Module1.SQObjectRelease(native);
        // An empty string is converted both ways 100 times, and each round trip must give back "".
        for (int i = 0; i < 100; i++)
        {
            Assert.Equal("", CLRConverters.SQStringToCLRString(CLRConverters.CLRStringToSQString("")));
        }
    }

    [Fact]
    public unsafe void ListKeepsAppendOrderAndRemovesAnyNode()
    {
        int a = 1, b = 2, c = 3;
        _SQList* list = null;
        list = Module1.SQListAppend(list, &a, 0);
        list = Module1.SQListAppend(list, &b, 0);
        list = Module1.SQListAppend(list, &c, 0);
        // Removing the middle node links a straight to c. Removing the head returns the next node
        // as the new head with prev cleared, and removing the last node returns null.
        list = Module1.SQListRemove(list, &b);
        Assert.True(list->value == &a && list->next->value == &c && list->next->next == null);
        list = Module1.SQListRemove(list, &a);
        Assert.True(list->value == &c && list->prev == null);
        list = Module1.SQListRemove(list, &c);
        Assert.True(list == null);
    }

    [Fact]
    public unsafe void DictionaryFindsValuesByEqualKeyAndReplaces()
    {
        _SQDictionary* dictionary = Module1.SQDictionaryCreate();
        _SQString* value = CLRConverters.CLRStringToSQString("first"), replacement = CLRConverters.CLRStringToSQString("second"), key = CLRConverters.CLRStringToSQString("name");
        Module1.SQDictionarySetObjectForKey(dictionary, value, key);
        // The key is a separate SQString with the same text, so keys match by content; the value
        // is replaced and the count stays 1.
        Module1.SQDictionarySetObjectForKey(dictionary, replacement, CLRConverters.CLRStringToSQString("name"));
        Assert.Equal(1u, Module1.SQDictionaryCount(dictionary));
        Assert.Equal("second", CLRConverters.SQStringToCLRString((_SQString*)Module1.SQDictionaryObjectForKey(dictionary, CLRConverters.CLRStringToSQString("name"))));
        Assert.True(Module1.SQDictionaryObjectForKey(dictionary, CLRConverters.CLRStringToSQString("other")) == null);
        Module1.SQObjectRelease(dictionary);
    }

    [Fact]
    public unsafe void LastPathComponentTakesEitherSeparator()
    {
        // The path mixes a backslash and a slash and ends in a NUL because the native function
        // takes a C string.
        fixed (byte* path = System.Text.Encoding.UTF8.GetBytes("C:\\Videos/holiday.mp4\0"))
        {
            Assert.Equal("holiday.mp4", CLRConverters.SQStringToCLRString(Module1.SQStringLastPathComponent((sbyte*)path)));
        }
    }

    [Fact]
    public void LoggerDropsMessagesBelowItsLevelAndTagsTheRest()
    {
        TextWriter previous = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        try
        {
            CLRLogger.EnableConsoleOutput();
            // Starting at level W drops the D message, and the rest are written as Level/Tag:
            // message. Lowering the level to V then lets verbose messages through.
            CLRLogger.Start(LogLevel.W);
            CLRLogger.D("Mirror", "hidden");
            CLRLogger.W("Mirror", "shown");
            CLRLogger.SetLoggingLevel(LogLevel.V);
            CLRLogger.V("Net", "verbose now");
        }
        finally
        {
            // Console.Out is restored even if a call throws, so later tests write to the real
            // console.
            Console.SetOut(previous);
        }
        Assert.Equal("W/Mirror: shown" + Environment.NewLine + "V/Net: verbose now" + Environment.NewLine, output.ToString());
    }

    [Fact]
    public unsafe void ConvertersAndRectsReadNativeRects()
    {
        tagRECT native = new tagRECT { left = 10, top = 20, right = 110, bottom = 70 };
        System.Windows.Rect rect = CLRConverters.ConvertLprectToRect(&native);
        // The rect becomes a position plus size: 110 − 10 = 100 wide and 70 − 20 = 50 high.
        Assert.Equal(new System.Windows.Rect(10, 20, 100, 50), rect);
        APRect apRect = new APRect(&native);
        Assert.Equal(100, apRect.Width());
        Assert.Equal(50, apRect.Height());
        Assert.False(apRect.IsZeroRect());
        apRect.SetZeroRect();
        Assert.True(apRect.IsZeroRect());
    }
}
