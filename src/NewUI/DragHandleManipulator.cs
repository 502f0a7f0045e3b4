/*
 * A grip that drags another element: pressing the grip and moving the pointer moves the target by
 * the accumulated offset and calls back on each step. The offset is kept under its key, so the
 * element comes back where the player left it.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace NewUI
{
    public class DragHandleManipulator : PointerManipulator
    {
        private readonly VisualElement moved;
        private readonly string key;
        private readonly Action<Vector2> onMove;
        private bool dragging;
        private Vector2 start, startOffset;

        public Vector2 Offset { get; private set; }

        public DragHandleManipulator(VisualElement target, string key, Action<Vector2> onMove)
        {
            moved = target;
            this.key = key;
            this.onMove = onMove;
            Offset = new Vector2(PlayerPrefs.GetFloat("drag." + key + ".x", 0f), PlayerPrefs.GetFloat("drag." + key + ".y", 0f));
        }

        /// <summary>The grip glyph the manipulator is added to.</summary>
        public static Label CreateHandle(string classes)
        {
            Label grip = UITK.L("fas drag-handle " + classes, "\uf58e"); // fa-grip-lines-vertical
            grip.pickingMode = PickingMode.Position;
            return grip;
        }

        protected override void RegisterCallbacksOnTarget()
        {
            target.RegisterCallback<PointerDownEvent>(OnDown);
            target.RegisterCallback<PointerMoveEvent>(OnMovePointer);
            target.RegisterCallback<PointerUpEvent>(OnUp);
        }

        protected override void UnregisterCallbacksFromTarget()
        {
            target.UnregisterCallback<PointerDownEvent>(OnDown);
            target.UnregisterCallback<PointerMoveEvent>(OnMovePointer);
            target.UnregisterCallback<PointerUpEvent>(OnUp);
        }

        private void OnDown(PointerDownEvent e)
        {
            dragging = true;
            start = e.position;
            startOffset = Offset;
            e.StopPropagation();
        }

        private void OnMovePointer(PointerMoveEvent e)
        {
            if (!dragging || moved == null) return;
            Offset = startOffset + ((Vector2)e.position - start);
            onMove?.Invoke(Offset);
            e.StopPropagation();
        }

        private void OnUp(PointerUpEvent e)
        {
            if (!dragging) return;
            dragging = false;
            PlayerPrefs.SetFloat("drag." + key + ".x", Offset.x);
            PlayerPrefs.SetFloat("drag." + key + ".y", Offset.y);
            e.StopPropagation();
        }
    }
}
