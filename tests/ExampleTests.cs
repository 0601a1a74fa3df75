/*
 * Calls the private Host.Main by reflection with zero and one argument; both must get exit code 1
 * from the usage check.
 */
using System;
using System.Reflection;
using Xunit;

public class ExampleTests
{
  [Fact]
  public void TheExampleWithoutAFileAndALocaleFailsWithItsUsage()
  {
    MethodInfo main = Type.GetType("Host, Example").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
    Assert.Equal(1, main.Invoke(null, new object[] { new string[0] }));
    Assert.Equal(1, main.Invoke(null, new object[] { new[] { "sample.xml" } }));
  }
}
