/*
 * xUnit tests that drive the WinRTServer projection from managed code. They activate TestClass and
 * CalcClass, await their async methods, and round-trip values through the ABI marshalers,
 * releasing each native value with its matching DisposeAbi or Dispose. Other tests cover null
 * delegates, throwing delegates, null and zero handles, and a task-based operation called through
 * its native vtable.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Windows.Foundation;
using WinRTServer;
using Xunit;

public class WinRTServerTests
{
    /// <summary>
    /// The shared callback for the Hello tests: with 6 and 7 it gives 42, the number the expected
    /// messages contain.
    /// </summary>
    private static readonly BinaryDelegate Multiply = (a, b) => a * b;

    [Fact]
    public void TestClassActivates() => Assert.NotNull(new TestClass());

    [Fact]
    public async Task HelloAsyncAnswersWithTheDelegatesResult()
    {
        var hello = await new TestClass().HelloAsync(Multiply, 6, 7);
        Assert.Equal("func(6, 7) = 42", hello.Message);
        // Elapsed time varies between runs, so the test only checks that it is not negative.
        Assert.True(hello.Duration >= TimeSpan.Zero);
    }

    [Fact]
    public async Task HelloActionAsyncCompletes()
    {
        var action = new TestClass().HelloActionAsync();
        await action;
        // Status is read after the await, when the action has finished.
        Assert.Equal(AsyncStatus.Completed, action.Status);
    }

    [Fact]
    public async Task HelloActionWithProgressReportsThenAnswers()
    {
        var events = new List<string>();
        var operation = new TestClass().HelloActionWithProgress(Multiply, 6, 7);
        // The handler is set before the await so the report is captured, and the expected list
        // fixes the order: progress 42 comes before the message.
        operation.Progress = (_, progress) => events.Add($"progress {progress}");
        events.Add((await operation).Message);
        Assert.Equal(new[] { "progress 42", "func(6, 7) = 42" }, events);
    }

    [Fact]
    public void AddSums() => Assert.Equal(13, CalcClass.Add(6, 7));

    [Fact]
    public async Task AddAsyncSums() => Assert.Equal(13, await CalcClass.AddAsync(6, 7));

    [Fact]
    public void CalcClassActivatesDirectlyAndThroughItsFactory()
    {
        Assert.NotNull(new CalcClass());
        // Wraps the native object behind CalcClass's static reference as an activation factory,
        // then activates a second instance through it.
        var factory = new ABI.WinRT.Interop.IActivationFactory(CalcClass.As<WinRT.IWinRTObject>().NativeObject);
        var instance = factory.ActivateInstance();
        // The finally block releases the raw pointer even when the assertion fails.
        try
        {
            Assert.NotNull(CalcClass.FromAbi(instance));
        }
        finally
        {
            ABI.WinRTServer.CalcClass.DisposeAbi(instance);
        }
    }

    [Fact]
    public void MarshalersRoundTrip()
    {
        var hello = new HelloStruct("hello", TimeSpan.FromTicks(12345));
        var marshaler = ABI.WinRTServer.HelloStruct.CreateMarshaler(hello);
        // GetAbi reads the native form held by the marshaler, and the marshaler is disposed only
        // after FromAbi has built the managed copy.
        Assert.Equal(hello, ABI.WinRTServer.HelloStruct.FromAbi(ABI.WinRTServer.HelloStruct.GetAbi(marshaler)));
        marshaler.Dispose();
        // FromManaged returns a native value that the caller owns, so it is freed with DisposeAbi.
        var owned = ABI.WinRTServer.HelloStruct.FromManaged(hello);
        Assert.Equal(hello, ABI.WinRTServer.HelloStruct.FromAbi(owned));
        ABI.WinRTServer.HelloStruct.DisposeAbi(owned);

        var subtract = ABI.WinRTServer.BinaryDelegate.FromManaged((a, b) => a - b);
        // The managed subtraction is called back through the wrapper: 7 - 3 = 4.
        Assert.Equal(4, ABI.WinRTServer.BinaryDelegate.CreateRcw(subtract)(7, 3));
        ABI.WinRTServer.BinaryDelegate.DisposeAbi(subtract);

        var testClass = new TestClass();
        var testClassAbi = ABI.WinRTServer.TestClass.FromManaged(testClass);
        Assert.Equal(testClass, ABI.WinRTServer.TestClass.FromAbi(testClassAbi));
        ABI.WinRTServer.TestClass.DisposeAbi(testClassAbi);

        var calcClasses = new[] { new CalcClass(), new CalcClass() };
        var calcClassesAbi = ABI.WinRTServer.CalcClass.FromManagedArray(calcClasses);
        // The array round-trips element by element, and DisposeAbiArray releases what
        // FromManagedArray produced.
        Assert.Equal(calcClasses, ABI.WinRTServer.CalcClass.FromAbiArray(calcClassesAbi));
        ABI.WinRTServer.CalcClass.DisposeAbiArray(calcClassesAbi);
    }

    [Fact]
    public unsafe void TaskBasedOperationAnswersNativeCallers()
    {
        // As in a program that has loaded the projection before it hands the operation out.
        RuntimeHelpers.RunModuleConstructor(typeof(TestClass).Module.ModuleHandle);
        // Task.FromResult gives a task that has already completed, so GetResults can be called at
        // once.
        var operation = Task.FromResult(42).AsAsyncOperation();
        using var reference = WinRT.ComWrappersSupport.CreateCCWForObject(operation).As(ABI.Windows.Foundation.IAsyncOperationMethods<int>.IID);
        var abi = reference.ThisPtr;
        nint name;
        // Slot 4 is GetRuntimeClassName, after IUnknown's three slots and GetIids. It returns
        // HRESULT 0 and a string that the caller frees.
        Assert.Equal(0, (*(delegate* unmanaged[Stdcall]<nint, nint*, int>**)abi)[4](abi, &name));
        Assert.Equal("Windows.Foundation.IAsyncOperation`1<Int32>", WinRT.MarshalString.FromAbi(name));
        WinRT.MarshalString.DisposeAbi(name);
        int result;
        // Slot 8 is GetResults, after IInspectable's six slots and the Completed setter and
        // getter.
        Assert.Equal(0, (*(delegate* unmanaged[Stdcall]<nint, int*, int>**)abi)[8](abi, &result));
        Assert.Equal(42, result);
    }

    [Fact]
    public void NullDelegateIsRefused()
    {
        var testClass = new TestClass();
        // Null delegates are refused when the call is made, before anything is awaited.
        Assert.Throws<ArgumentException>(() => testClass.HelloAsync(null, 1, 2));
        Assert.Throws<ArgumentException>(() => testClass.HelloActionWithProgress(null, 1, 2));
    }

    [Fact]
    public async Task ThrowingDelegateFailsTheAwait()
    {
        var testClass = new TestClass();
        BinaryDelegate fails = (a, b) => throw new InvalidOperationException();
        // The delegate's exception reaches the awaiting caller as a COMException with the same
        // HResult.
        var failed = await Assert.ThrowsAsync<COMException>(async () => await testClass.HelloAsync(fails, 1, 2));
        Assert.Equal(new InvalidOperationException().HResult, failed.HResult);
        var operation = testClass.HelloActionWithProgress(fails, 1, 2);
        // A throwing delegate has no value to report, so any progress fails the test.
        operation.Progress = (_, progress) => Assert.Fail("no progress from a failed delegate");
        await Assert.ThrowsAsync<COMException>(async () => await operation);
    }

    [Fact]
    public void MarshalersAnswerNullAndZero()
    {
        // A null managed value maps to a null marshaler or a zero pointer, and a zero pointer maps
        // back to null.
        Assert.Null(ABI.WinRTServer.BinaryDelegate.CreateMarshaler(null));
        Assert.Null(ABI.WinRTServer.TestClass.CreateMarshaler(null));
        Assert.Equal(0, ABI.WinRTServer.TestClass.GetAbi(null));
        Assert.Equal(0, ABI.WinRTServer.TestClass.FromManaged(null));
        Assert.Null(ABI.WinRTServer.TestClass.FromAbi(0));
        Assert.Null(ABI.WinRTServer.CalcClass.CreateMarshaler(null));
        Assert.Equal(0, ABI.WinRTServer.CalcClass.GetAbi(null));
        Assert.Equal(0, ABI.WinRTServer.CalcClass.FromManaged(null));
        Assert.Null(ABI.WinRTServer.CalcClass.FromAbi(0));
    }
}
