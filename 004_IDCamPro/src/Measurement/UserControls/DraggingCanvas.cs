using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace IDCamPro.Measurement.UserControls;

/// <summary>
/// A canvas whose direct children can be dragged with the left mouse button. Elements registered
/// with allowDrag false stay fixed.
/// </summary>
public class DraggingCanvas : Canvas
{
	private Point elementStartPosition;
	private Point mouseStartPosition;
	private Boolean allowDrag;
	private UIElement draggedElement;

	// contains all elements that cannot be dragged
	private List<UIElement> ignoreDragList = new();

	/// <summary>
	///     Constructor
	/// </summary>
	public DraggingCanvas()
	{
		// Keeps dragged children from drawing outside the canvas.
		ClipToBounds = true;
	}

	public UIElement DraggedElement
	{
		get { return this.draggedElement; }
		// Moves mouse capture to the new element so that move and up events keep arriving after
		// the pointer leaves it.
		set
		{
			if (this.draggedElement != null)
				this.draggedElement.ReleaseMouseCapture();
			this.draggedElement = value;
			if (this.draggedElement != null)
				this.draggedElement.CaptureMouse();
		}
	}

	/// <summary>
	///     If allowDrag is false, then the element will not be draggable.
	/// </summary>
	public void Add(UIElement element, Boolean allowDrag = true)
	{
		Children.Add(element);
		if (!allowDrag)
			ignoreDragList.Add(element);
	}

	public void Remove(UIElement element)
	{
		this.ignoreDragList.Remove(element);
		Children.Remove(element);
	}

	internal bool ContainsElement(UIElement element)
	{
		return Children.Contains(element);
	}

	protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
	{
		base.OnPreviewMouseLeftButtonDown(e);

		// Cleared first so that a click on empty canvas or a fixed element never starts a drag.
		this.allowDrag = false;

		// Capture initial mouse-position
		this.mouseStartPosition = e.GetPosition(this);

		// Capture item to be dragged
		this.DraggedElement = this.GetContainingVisual(e.Source as DependencyObject);
		if (this.DraggedElement == null)
			return;

		var oldX = GetLeft(this.DraggedElement);
		// A child that was never positioned has NaN for Left and Top. It is treated as 0 so the
		// delta arithmetic stays finite.
		if (oldX.Equals(Double.NaN))
			oldX = 0;
		var oldY = GetTop(this.DraggedElement);
		if (oldY.Equals(Double.NaN))
			oldY = 0;

		// Capture item initial position
		this.elementStartPosition = new Point(oldX, oldY);

		this.allowDrag = true;

		RaiseDragStarted(this.DraggedElement);
	}

	/// <summary>
	///     Walk up the tree from the starting element,
	///     until we find an element that we can drag. Until
	///     we get to the canvas. Then we return null;
	/// </summary>
	/// <param name="e"></param>
	/// <returns></returns>
	private UIElement GetContainingVisual(DependencyObject e)
	{
		while (e != null)
		{
			var checkMe = e as UIElement;
			// Only a direct child that is not in the ignore list can be dragged. A hit on a nested
			// part walks up to that child.
			if (checkMe != null && this.Children.Contains(checkMe) && !this.ignoreDragList.Contains(checkMe))
				break;
			// Some hit sources, such as content elements, are not Visuals, so the logical parent
			// is used for them.
			if (e is Visual || e is Visual3D)
				e = VisualTreeHelper.GetParent(e);
			else
				e = LogicalTreeHelper.GetParent(e);
		}
		return e as UIElement;
	}

	protected override void OnPreviewMouseMove(MouseEventArgs e)
	{
		base.OnPreviewMouseMove(e);
		if (this.DraggedElement != null)
		{
			// A drag whose button was released unseen (capture lost) moves nothing.
			if (this.allowDrag && e.LeftButton == MouseButtonState.Pressed)
			{
				// calc delta
				var mousePosition = e.GetPosition(this);
				var delta = mousePosition - this.mouseStartPosition;
				var newPositionXY = new Point(this.elementStartPosition.X + delta.X, this.elementStartPosition.Y + delta.Y);

				// *** is the position within the visible bounds.
				var allowedMovement = new Rect(0, 0, this.ActualWidth - this.DraggedElement.RenderSize.Width,
					this.ActualHeight - this.DraggedElement.RenderSize.Height);
				if (allowedMovement.Contains(newPositionXY))
				{
					// A dragging element stores its own position, so the point is written to it
					// instead of to Canvas.Left and Canvas.Top.
					if (this.DraggedElement is IDraggingElement)
					{
						var dragElement = (IDraggingElement)this.DraggedElement;
						dragElement.Point.X = newPositionXY.X;
						dragElement.Point.Y = newPositionXY.Y;
						dragElement.Point = dragElement.Point;
					}
					else
					{
						// apply
						SetLeft(this.DraggedElement, newPositionXY.X);
						SetTop(this.DraggedElement, newPositionXY.Y);
					}
					RaiseDragging(this.DraggedElement);
				}
			}
		}
	}

	protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
	{
		base.OnPreviewMouseUp(e);

		if (this.allowDrag)
		{
			if (this.DraggedElement != null)
			{
				RaiseDragCompleted(this.DraggedElement);
				// Releases mouse capture through the setter.
				this.DraggedElement = null;
			}
		}
	}

	#region Public API Section

	/// <summary>
	/// Gives NaN components for an element that has no Canvas position.
	/// </summary>
	public static Point GetLocation(UIElement element)
	{
		return new Point(GetLeft(element), GetTop(element));
	}

	public static void SetLocation(UIElement element, Point point)
	{
		if (element is IDraggingElement de)
		{
			de.Point.X = point.X;
			de.Point.Y = point.Y;
		}
		else
		{
			SetLeft(element, point.X);
			SetTop(element, point.Y);
		}
	}

	/// <summary>
	///     Event that is raised when drag starts.
	/// </summary>
	public event EventHandler<LocationChangedEventArgs>? DragStarted;

	/// <summary>
	///     Event that is raised when active dragging.
	/// </summary>
	public event EventHandler<LocationChangedEventArgs>? Dragging;

	/// <summary>
	///     Event that is raised when drag ends.
	/// </summary>
	public event EventHandler<LocationChangedEventArgs>? DragCompleted;

	#endregion Public API Section

	#region Helpers for Public API Section

	internal void RaiseDragStarted(UIElement draggedElement)
	{
		var pt = GetLocation(draggedElement);

		this.DragStarted?.Invoke(this, new LocationChangedEventArgs
		{
			DraggedElement = draggedElement,
			Point = pt
		});
	}

	internal void RaiseDragging(UIElement draggedElement)
	{
		var pt = GetLocation(draggedElement);

		this.Dragging?.Invoke(this, new LocationChangedEventArgs
		{
			DraggedElement = draggedElement,
			Point = pt
		});
	}

	internal void RaiseDragCompleted(UIElement draggedElement)
	{
		var pt = GetLocation(draggedElement);

		this.DragCompleted?.Invoke(this, new LocationChangedEventArgs
		{
			DraggedElement = draggedElement,
			Point = pt
		});
	}

	#endregion Helpers for Public API Section
}

public class LocationChangedEventArgs : EventArgs
{
	private UIElement draggedElement;
	private Point point;

	public UIElement DraggedElement
	{
		get { return this.draggedElement; }
		set { this.draggedElement = value; }
	}

	public Point Point
	{
		get { return this.point; }
		set { this.point = value; }
	}
}
