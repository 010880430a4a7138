using System.Linq;
using System.Text.RegularExpressions;
using Quavarel;
using Quavarel.Managers;
using Xunit;

namespace Catastrophe.Tests
{
	public class BootTests
	{
		class Listener : IEventListener { }

		[Fact]
		public void TheLoaderLoadsEveryManagerInPriorityOrderThenSaysSo()
		{
			using (Session session = new Session())
			{
				bool completed = false;
				KoEvents.RegisterEventListener(KoLoader.LOADING_COMPLETE, new Listener(), () => completed = true);

				Assert.True(session.WaitFor(() => completed, 10));

				int[] priorities = session.Log
					.Select(line => Regex.Match(line, @"^\[KoLoader\] Loading \w+ \(priority (-?\d+)\)"))
					.Where(match => match.Success)
					.Select(match => int.Parse(match.Groups[1].Value))
					.ToArray();
				Assert.True(priorities.Length >= 10);
				Assert.Equal(priorities.OrderBy(p => p), priorities);
				Assert.Equal(KoLoader.Get.TotalManagers, KoLoader.Get.LoadedManagers);
				Assert.Equal(0, KoLoader.Get.FailedManagers);
			}
		}
	}
}
