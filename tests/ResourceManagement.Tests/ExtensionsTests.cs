/*
 * Checks, on tasks that have already completed, how the Then extension passes on a result, a fault
 * or a cancellation to the caller. It also checks that StripHtmlCharsFromString cuts a string at
 * its first line break.
 */
using System;
using System.Threading.Tasks;
using ResourceManagement.Extensions;
using Xunit;

namespace ResourceManagement.Tests
{
	/// <summary>The rules of Extensions/ that every call to the portal API rests on.</summary>
	public class ExtensionsTests
	{
		[Fact]
		public async Task ThenCarriesFaultsAndCancellationsThroughThePipeline()
		{
			var fault = new InvalidOperationException("down");
			var faulted = Task.FromException<int>(fault).Then(i => Task.FromResult(i + 1));
			Assert.Same(fault, await Assert.ThrowsAsync<InvalidOperationException>(() => faulted));

			var nextFaulted = Task.FromResult(1).Then<int, int>(i => throw fault);
			Assert.Same(fault, await Assert.ThrowsAsync<InvalidOperationException>(() => nextFaulted));

			// A canceled source task and a continuation that returns a null task both end as a
			// TaskCanceledException.
			await Assert.ThrowsAsync<TaskCanceledException>(() => Task.FromCanceled<int>(new System.Threading.CancellationToken(true)).Then(i => Task.FromResult(i)));
			await Assert.ThrowsAsync<TaskCanceledException>(() => Task.FromResult(1).Then(i => (Task<int>)null));

			Assert.Equal(3, await Task.FromResult(1).Then(i => Task.Delay(10).ContinueWith(t => i + 2)));
		}

		[Fact]
		public void StripHtmlCharsFromStringKeepsTheTextBeforeTheFirstBreak()
		{
			// Only a "<br />" cuts the string, so other markup stays in place, and a null string
			// comes back as null.
			Assert.Equal("Bed 4", "Bed 4<br />ICU<br />x".StripHtmlCharsFromString());
			Assert.Equal("<b>Bed</b> 4", "<b>Bed</b> 4".StripHtmlCharsFromString());
			Assert.Null(((string)null).StripHtmlCharsFromString());
		}
	}
}
