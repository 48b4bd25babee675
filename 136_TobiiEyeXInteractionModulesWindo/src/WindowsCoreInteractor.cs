/*
 * An interactor for a window-core agent with settable bounds and an optional mask and automation
 * element. Its Id comes from the nested Identifier as "agentId.localId", which
 * ProcessAgentProvider.TryGet splits to find the owning agent. WindowId is the window handle as a
 * decimal string, the same form queries carry. Highlighting uses the bounds unchanged, with no
 * margin.
 */
using System.Windows;
using Tobii.EyeX.Automation;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.Extensions;
using Tobii.Interaction;
using Tobii.Tech.NETCommon.Mathematics;
using Rectangle = Tobii.Tech.NETCommon.Mathematics.Rectangle;

namespace Tobii.EyeX.Interaction.Modules.WindowsCore
{
    [System.Diagnostics.DebuggerDisplay("{Id} {Bounds}")]
    internal class WindowsCoreInteractor : Interactor, IHighlightableInteractor
    {
        public WindowsCoreInteractor(Identifier identifier, System.IntPtr windowHandle, Rectangle bounds)
            : base(identifier.ToString())
        {
            // Parented to the root id until SetParentId changes it.
            ParentId = "_RootId";
            WindowId = windowHandle.ToString();
            Bounds = bounds;

            HighlightMargin = new Thickness(0);
        }

        public Rectangle Bounds { get; set; }

        public Rectangle HighlightBounds => Bounds;

        public Thickness HighlightMargin { get; }

        public FocusType FocusType { get; set; }

        public AutomationElementWrapper AutomationElement { get; set; }

        public override Rectangle GetBounds()
        {
            return Bounds;
        }

        public void SetParentId(string parentId)
        {
            ParentId = parentId;
        }

        public void SetMask(int columnCount, int rowCount, byte[] data)
        {
            // The mask covers columnCount by rowCount cells taken from data.
            Mask = new Tobii.Interaction.Mask(columnCount, rowCount, data);
        }

        public void SetMaskBounds(Rectangle? maskBounds)
        {
            MaskBounds = maskBounds;
        }

        public class Identifier
        {
            private readonly WindowInteractorAgent _agent;
            private readonly string _id;

            public Identifier(WindowInteractorAgent agent, string id)
            {
                _agent = agent;
                _id = id;
            }

            public Identifier(WindowInteractorAgent agent, Rectangle rectangleAsId)
                : this(agent,
                    $"{rectangleAsId.X}-{rectangleAsId.Y}-{rectangleAsId.Height}-{rectangleAsId.Width}")
            {
            }

            /// <summary>
            /// Returns the text before the first '.'; an id without a dot is returned whole.
            /// </summary>
            public static string ExtractAgentIdFromId(string interactorId) => interactorId.Split('.')[0];

            /// <summary>
            /// "_RootId" is left without a prefix, so it stays the same for every agent.
            /// </summary>
            public override string ToString() => _id == "_RootId" ? _id : $"{_agent.Id}.{_id}";
        }
    }
}
