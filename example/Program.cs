// A caller of the WinRTServer projection: activates TestClass and CalcClass and calls each of
// their methods once with x and y from the command line (2 and 3 when none are given).
using System;
using WinRTServer;

int x = args.Length > 0 ? int.Parse(args[0]) : 2;
int y = args.Length > 1 ? int.Parse(args[1]) : 3;
BinaryDelegate multiply = (a, b) => a * b;

var testClass = new TestClass();
var hello = await testClass.HelloAsync(multiply, x, y);
Console.WriteLine($"HelloAsync: {hello.Message} (took {hello.Duration.TotalMilliseconds} ms)");

await testClass.HelloActionAsync();
Console.WriteLine("HelloActionAsync: completed");

var operation = testClass.HelloActionWithProgress(multiply, x, y);
operation.Progress = (_, progress) => Console.WriteLine($"HelloActionWithProgress progress: {progress}");
Console.WriteLine($"HelloActionWithProgress: {(await operation).Message}");

Console.WriteLine($"CalcClass.Add({x}, {y}) = {CalcClass.Add(x, y)}");
Console.WriteLine($"CalcClass.AddAsync({x}, {y}) = {await CalcClass.AddAsync(x, y)}");

var calcClass = new CalcClass();
var factory = new ABI.WinRT.Interop.IActivationFactory(CalcClass.As<WinRT.IWinRTObject>().NativeObject);
var instance = factory.ActivateInstance();
Console.WriteLine($"CalcClass activated: {calcClass is not null}, again through its factory: {CalcClass.FromAbi(instance) is not null}");
ABI.WinRTServer.CalcClass.DisposeAbi(instance);
