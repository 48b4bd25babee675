using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Briteza.ElementDetection.Models;
using Briteza.ElementDetection.Models.UIAutomation.Conditions;
using Briteza.ElementDetection.Models.UIAutomation.Element;
using Interop.UIAutomationClient;
using Moq;
using Xunit;
using ControlType = Briteza.ElementDetection.Models.UIAutomation.Mapping.ControlType;
using TreeScope = Briteza.ElementDetection.Models.UIAutomation.Mapping.TreeScope;

namespace Briteza.ElementDetection.Tests
{
    /// <summary>
    /// A fake automation tree: elements with a name, a control type, children and patterns; FindAll
    /// walks the children (and their subtrees for Descendants) and keeps those the condition takes.
    /// </summary>
    public class ElementTests
    {
        private class FakeCondition : IUIAutomationCondition
        {
            public Func<FakeElement, bool> Matches;
        }

        private class FakeArray : IUIAutomationElementArray
        {
            private readonly IUIAutomationElement[] _elements;
            public FakeArray(IEnumerable<IUIAutomationElement> elements) { _elements = elements.ToArray(); }
            public int Length => _elements.Length;
            public IUIAutomationElement GetElement(int index) => _elements[index];
        }

        private class FakeElement
        {
            public readonly Mock<IUIAutomationElement> Native = new Mock<IUIAutomationElement>();
            public readonly List<FakeElement> Children = new List<FakeElement>();
            public string Name;
            public ControlType Type;

            public FakeElement(string name, ControlType type, params FakeElement[] children)
            {
                Name = name;
                Type = type;
                Children.AddRange(children);
                Native.SetupGet(e => e.CurrentName).Returns(() => Name);
                Native.SetupGet(e => e.CurrentControlType).Returns(() => (int)Type);
                Native.Setup(e => e.FindAll(It.IsAny<Interop.UIAutomationClient.TreeScope>(), It.IsAny<IUIAutomationCondition>()))
                    .Returns((Interop.UIAutomationClient.TreeScope scope, IUIAutomationCondition condition) =>
                        new FakeArray(Scope(scope).Where(((FakeCondition)condition).Matches).Select(e => e.Native.Object)));
            }

            private IEnumerable<FakeElement> Scope(Interop.UIAutomationClient.TreeScope scope)
            {
                if (scope.HasFlag(Interop.UIAutomationClient.TreeScope.TreeScope_Element))
                    yield return this;
                foreach (var child in Children)
                {
                    if (scope.HasFlag(Interop.UIAutomationClient.TreeScope.TreeScope_Descendants))
                        foreach (var element in child.Scope(Interop.UIAutomationClient.TreeScope.TreeScope_Subtree))
                            yield return element;
                    else if (scope.HasFlag(Interop.UIAutomationClient.TreeScope.TreeScope_Children))
                        yield return child;
                }
            }
        }

        private static FakeElement Window(out FakeElement ok)
        {
            ok = new FakeElement("OK", ControlType.Button);
            return new FakeElement("Window", ControlType.Window,
                new FakeElement("Pane", ControlType.Pane, ok, new FakeElement("Name", ControlType.Edit)),
                new FakeElement("Cancel", ControlType.Button));
        }

        [Fact]
        public void FindAll_ByCondition_FindsTheMatchingDescendantsOnly()
        {
            var window = new AutomationElement(Window(out _).Native.Object);
            var buttons = new Condition(new FakeCondition { Matches = e => e.Type == ControlType.Button });

            Assert.Equal(new[] { "OK", "Cancel" }, window.FindAll(TreeScope.Descendants, buttons).Select(e => e.Name));
            Assert.Empty(window.FindAll(TreeScope.Children, buttons).Where(e => e.Name == "OK"));
            Assert.Equal(new[] { "Window" }, window.FindAll(TreeScope.Element, new Condition(new FakeCondition { Matches = e => e.Name == "Window" })).Select(e => e.Name));
        }

        [Fact]
        public void Activate_InvokesAnInvokableElement_AndExpandsACollapsedOne()
        {
            Window(out var ok);
            var invoke = new Mock<IUIAutomationInvokePattern>();
            ok.Native.Setup(e => e.GetCurrentPattern(10000)).Returns(invoke.Object);

            new Element(new AutomationElement(ok.Native.Object)).Activate();
            invoke.Verify(p => p.Invoke(), Times.Once);

            var comboBox = new FakeElement("Language", ControlType.ComboBox);
            var expandCollapse = new Mock<IUIAutomationExpandCollapsePattern>();
            expandCollapse.SetupGet(p => p.CurrentExpandCollapseState).Returns(ExpandCollapseState.ExpandCollapseState_Collapsed);
            comboBox.Native.Setup(e => e.GetCurrentPattern(10005)).Returns(expandCollapse.Object);

            new Element(new AutomationElement(comboBox.Native.Object)).Activate();
            expandCollapse.Verify(p => p.Expand(), Times.Once);
            expandCollapse.Verify(p => p.Collapse(), Times.Never);
        }

        [Fact]
        public void FindAllAsync_WithATimeout_GivesUpOnAHangingSearch()
        {
            var window = Window(out _);
            var release = new ManualResetEventSlim();
            window.Native.Setup(e => e.FindAll(It.IsAny<Interop.UIAutomationClient.TreeScope>(), It.IsAny<IUIAutomationCondition>()))
                .Returns(() => { release.Wait(); return new FakeArray(new IUIAutomationElement[0]); });
            var buttons = new Condition(new FakeCondition { Matches = e => e.Type == ControlType.Button });
            try
            {
                var search = new AutomationElement(window.Native.Object).FindAllAsync(TreeScope.Descendants, TimeSpan.FromMilliseconds(100), buttons);

                Assert.Same(search, Task.WhenAny(search, Task.Delay(5000)).Result);
                Assert.IsType<TimeoutException>(search.Exception.InnerException);
            }
            finally
            {
                release.Set();
            }
        }
    }
}
