using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Windows.Media;

namespace WELTETIX.WPFCore
{
	/// <summary>
	/// 可視オブジェクトの位置を求める便利メソッドを提供する
	/// </summary>
	public static class VisualObjectAlign
	{
		#region Size 関連 メソッド

		/// <summary>
		/// アスペクト比が等しいまま、一方の辺がコンテナの同じ方向の辺いっぱいになるような
		/// Size を作る。
		/// </summary>
		/// <param name="objectSize">被写体の Size</param>
		/// <param name="containerSize">コンテナの Size</param>
		/// <returns>被写体の Size</returns>
		/// <remarks>
		/// 注意：アスペクト比が壊れるのを防ぐため、double 値は int 化してから返す。
		/// </remarks>
		public static Size FillWithRatio(Size objectSize, Size containerSize)
		{
			// Tells how many times the object exceeds the container on each axis. Values below 1
			// mean the object is smaller, so it is scaled up.
			double containerWidthRatio = objectSize.Width / containerSize.Width;
			double containerHeightRatio = objectSize.Height / containerSize.Height;
			// The larger ratio makes both sides fit. A 400x300 object in a 200x200 container gives
			// 2 and 1.5, so it becomes 200x150. A 100x50 object gives 0.5, so it becomes 200x100.
			double ratio = Math.Max(containerWidthRatio, containerHeightRatio);
			
			// 0 割防止。大抵、containerSize が 0 ピクセル
			if (ratio <= 0) return objectSize;
			
			// 注意：アスペクト比が壊れるのを防ぐため int 化
			return new Size((int)(objectSize.Width / ratio), (int)(objectSize.Height / ratio));
		}

		/// <summary>
		/// アスペクト比が等しいまま、一方の辺がコンテナの同じ方向の辺いっぱいになるような
		/// 矩形を得る。
		/// </summary>
		/// <param name="objectSize">被写体の Size</param>
		/// <param name="containerRect">コンテナの矩形</param>
		/// <returns>調整後の被写体の矩形</returns>
		public static Rect FillWithRatio(Size objectSize, Rect containerRect)
		{
			// Centers the fitted size in the container. In (10, 20, 200, 200), a 200x150 size gets
			// Y = 100 - 75 + 20 = 45.
			Size size = FillWithRatio(objectSize, containerRect.Size);

			// 中央に寄せる
			return new Rect(
				containerRect.Width / 2 - size.Width / 2 + containerRect.X,
				containerRect.Height / 2 - size.Height / 2 + containerRect.Y,
				size.Width, size.Height);
		}

		/// <summary>
		/// オブジェクトの Size から、中心点の Point オブジェクトを生成して返す。
		/// </summary>
		/// <param name="objectSize"></param>
		/// <returns></returns>
		public static Point CenterPoint(Size objectSize)
		{
			return new Point(objectSize.Width / 2, objectSize.Height / 2);
		}

		/// <summary>
		/// オブジェクトの矩形から、中心点の Point オブジェクトを生成して返す。
		/// </summary>
		/// <param name="objectRect"></param>
		/// <returns></returns>
		public static Point CenterPoint(Rect objectRect)
		{
			return new Point(
				objectRect.Left + objectRect.Width / 2,
				objectRect.Top + objectRect.Height / 2);
		}

		/// <summary>
		/// 指定した Point に、中心点が合うような Rect を作り出す。
		/// RenderSize などと組み合わせて使う想定。
		/// </summary>
		/// <param name="objectSize">矩形の大きさを持つオブジェクトの Size</param>
		/// <param name="point">中心に置く座標</param>
		/// <returns>座標に配置されたオブジェクトの Rect</returns>
		public static Rect CenterOverPoint(Size objectSize, Point point)
		{
			return new Rect(
				point.X - objectSize.Width / 2, point.Y - objectSize.Height / 2,
				objectSize.Width, objectSize.Height);
		}

		/// <summary>
		/// 指定した Point に、中心点が合うような Rect を作り出す。
		/// </summary>
		/// <param name="objectRect">矩形を持つオブジェクトの Rect。エッジとサイズは使われる</param>
		/// <param name="point">中心に置く座標</param>
		/// <returns>座標に配置されたオブジェクトの Rect</returns>
		public static Rect CenterOverPoint(Rect objectRect, Point point)
		{
			return new Rect(
				point.X - objectRect.Width / 2, point.Y - objectRect.Height / 2,
				objectRect.Width, objectRect.Height);
		}

		/// <summary>
		/// 指定した Rect に、中心点が合うような Rect を作り出す。
		/// </summary>
		/// <param name="objectRect">被写体の矩形</param>
		/// <param name="containerRect">コンテナの矩形</param>
		/// <returns>中寄せされた被写体の矩形</returns>
		public static Rect CenterOverRect(Rect objectRect, Rect containerRect)
		{
			// Only the container's center is used. The object keeps its size, and its own position
			// is ignored.
			return CenterOverPoint(objectRect, CenterPoint(containerRect));
		}

		/// <summary>
		/// 指定した Point を、コンテナの矩形の内側に収まるように移動する。
		/// </summary>
		/// <param name="point">移動する座標</param>
		/// <param name="containerRect">コンテナの矩形</param>
		/// <returns>矩形の内側に収めた座標</returns>
		public static Point MoveInto(Point point, Rect containerRect)
		{
			// Point is a struct, so the caller's value is not changed. Right and Bottom count as
			// inside, so a point exactly on the edge stays where it is.
			Point movedPoint = point;

			// 横方向
			if (movedPoint.X < containerRect.X)
			{
				movedPoint.X = containerRect.X;
			}
			else if (movedPoint.X > containerRect.Right)
			{
				movedPoint.X = containerRect.Right;
			}

			// 縦方向
			if (movedPoint.Y < containerRect.Y)
			{
				movedPoint.Y = containerRect.Y;
			}
			else if (movedPoint.Y > containerRect.Bottom)
			{
				movedPoint.Y = containerRect.Bottom;
			}

			return movedPoint;
		}

		#endregion // Size 関連 メソッド

		#region 画面境界 関連 メソッド

		/// <summary>
		/// 指定したビジュアルオブジェクトの座標のエッジの、上座標・左座標を計算し
		/// Point 型で返す。このメソッドは、指定した矩形を、画面の作業領域内に
		/// 収めるのにちょうどいい Point 型を返す。矩形が作業領域より大きい場合は、
		/// 作業領域の左上になる。
		/// </summary>
		/// <param name="bounds">画面の座標に対する矩形</param>
		/// <returns>移動後の左上座標</returns>
		public static Point MoveToScreenBounds(Rect bounds)
		{
			return MoveToScreenBounds(bounds, new Thickness(0));
		}

		/// <summary>
		/// 指定したビジュアルオブジェクトの座標のエッジの、上座標・左座標を計算し
		/// Point 型で返す。このメソッドは、指定した矩形を、画面の作業領域内に
		/// 収めるのにちょうどいい Point 型を返す。矩形が作業領域より大きい場合は、
		/// 作業領域の左上になる。
		/// </summary>
		/// <param name="bounds">画面の座標に対する矩形</param>
		/// <param name="margin">矩形からはみ出ないようにするマージン</param>
		/// <returns>移動後の左上座標</returns>
		public static Point MoveToScreenBounds(Rect bounds, Thickness margin)
		{
			Point point = bounds.Location;
			// Picks the monitor whose area best matches bounds, converting with the system DPI.
			// WorkingArea is in WPF units, like bounds.
			Rect singleScreenBounds = Screen.FromRect(bounds).WorkingArea;
			singleScreenBounds.Offset(margin.Left, margin.Top);
			// Margins wider than the working area would make Width negative, and Rect rejects that
			// with an exception.
			singleScreenBounds.Width -= (margin.Left + margin.Right);
			singleScreenBounds.Height -= (margin.Top + margin.Bottom);

			// 右方向 はみ出対策
			if (point.X + bounds.Width > singleScreenBounds.Right)
			{
				// The right edge is checked before the left. When the rect is wider than the area,
				// the left check wins and X lands on the area's left edge.
				point.X = singleScreenBounds.Right - bounds.Width;
			}
			// 左方向 はみ出対策
			if (point.X < singleScreenBounds.Left)
			{
				point.X = singleScreenBounds.Left;
			}

			// 下方向 はみ出対策
			if (point.Y + bounds.Height > singleScreenBounds.Bottom)
			{
				// Same order vertically: if the rect is too tall, the top check wins.
				point.Y = singleScreenBounds.Bottom - bounds.Height;
			}
			// 上方向 はみ出対策
			if (point.Y < singleScreenBounds.Top)
			{
				point.Y = singleScreenBounds.Top;
			}

			// Only the location is returned; the caller keeps the original size.
			return point;
		}

		/// <summary>
		/// Rect で渡したオブジェクトを画面の作業領域内に収める、
		/// はみ出さない Rect を返す。オブジェクトが作業領域より大きい
		/// 場合は左上が作業領域の左上にくる。
		/// このメソッドは WinForms の時のように、点のかたまりである
		/// Rectangle オブジェクトを渡して使うことはできず、必ずサイズを
		/// 持った Rect を渡すこと。
		/// </summary>
		/// <param name="bounds">画面の座標に対するオブジェクトの矩形</param>
		/// <returns>はみ出さない矩形</returns>
		public static Rect FitToScreenBounds(Rect bounds)
		{
			return FitToScreenBounds(bounds, new Thickness(0));
		}

		/// <summary>
		/// Rect で渡したオブジェクトを画面の作業領域内に収める、
		/// はみ出さない Rect を返す。オブジェクトが作業領域より大きい
		/// 場合は左上が作業領域の左上にくる。
		/// このメソッドは WinForms の時のように、点のかたまりである
		/// Rectangle オブジェクトを渡して使うことはできず、必ずサイズを
		/// 持った Rect を渡すこと。
		/// </summary>
		/// <param name="bounds">画面の座標に対するオブジェクトの矩形</param>
		/// <param name="margin">画面にかかるマージン</param>
		/// <returns>はみ出さない矩形</returns>
		public static Rect FitToScreenBounds(Rect bounds, Thickness margin)
		{
			Rect singleScreenBounds = Screen.FromRect(bounds).WorkingArea;
			singleScreenBounds.Offset(margin.Left, margin.Top);
			singleScreenBounds.Width -= (margin.Left + margin.Right);
			singleScreenBounds.Height -= (margin.Top + margin.Bottom);
			Size screenSize = singleScreenBounds.Size;

			// サイズの調整
			// (はみだし対策はしない)
			if (bounds.Width > screenSize.Width)
			{
				// The size is clamped first, so the position step below can always place the rect
				// fully inside the area.
				bounds.Width = screenSize.Width;
			}
			if (bounds.Height > screenSize.Height)
			{
				bounds.Height = screenSize.Height;
			}

			// 位置の調整
			Rect newBounds = bounds;
			// 右方向 はみ出対策
			if (newBounds.Left < singleScreenBounds.Left)
			{
				// After the size clamp only one side can overflow, so else-if is enough.
				newBounds.X = singleScreenBounds.Left;
			}
			else if (newBounds.Right > singleScreenBounds.Right)
			{
				newBounds.X = singleScreenBounds.Right - newBounds.Width;
			}

			// 下方向 はみ出対策
			if (newBounds.Top < singleScreenBounds.Top)
			{
				newBounds.Y = singleScreenBounds.Top;
			}
			else if (newBounds.Bottom > singleScreenBounds.Bottom)
			{
				newBounds.Y = singleScreenBounds.Bottom - newBounds.Height;
			}

			return newBounds;
		}

		#endregion // 画面境界 関連 メソッド

		#region 物理ピクセル関連 メソッド

		/// <summary>
		/// Point を、物理ピクセル位置に移動する
		/// </summary>
		/// <param name="source">HwndSource</param>
		/// <param name="point">Point</param>
		/// <returns>丸め処理を受けた Point</returns>
		public static Point SnapToDevicePixels(PresentationSource source, Point point)
		{
			// Without a source there is no device transform, so the point is returned unchanged.
			if (source == null) return point;

			// 解像度変換行列
			Point snappedPoint;
			Matrix transToDevice = source.CompositionTarget.TransformToDevice;

			// 物理ピクセル座標に移動
			snappedPoint = transToDevice.Transform(point);
			// Math.Round rounds halves to even by default, so 2.5 becomes 2 and 3.5 becomes 4.
			snappedPoint.X = Math.Round(snappedPoint.X);
			snappedPoint.Y = Math.Round(snappedPoint.Y);
			// 解像度依存を廃する
			return source.CompositionTarget.TransformFromDevice.Transform(snappedPoint);
		}

		/// <summary>
		/// Rect を、物理ピクセル位置に移動する
		/// </summary>
		/// <param name="source">HwndSource</param>
		/// <param name="rect">Rect</param>
		/// <returns>丸め処理を受けた Rect</returns>
		public static Rect SnapToDevicePixels(PresentationSource source, Rect rect)
		{
			if (source == null) return rect;
			// Each corner is snapped on its own, so the size can change by up to one device pixel.
			return new Rect(
				SnapToDevicePixels(source, rect.Location),
				SnapToDevicePixels(source, rect.BottomRight));
		}

		/// <summary>
		/// 物理ピクセル位置の情報の座標を、System.Windows 単位に変換する
		/// </summary>
		/// <param name="source">PresentationSource</param>
		/// <param name="point">物理ピクセル位置の情報の座標</param>
		/// <returns>System.Windows 位置に合わせた座標</returns>
		public static Point ConvertFromDevicePixels(PresentationSource source, Point point)
		{
			// Without a source or composition target, the input is returned as given.
			if (source == null || source.CompositionTarget == null) return point;
			return source.CompositionTarget.TransformFromDevice.Transform(point);
		}

		/// <summary>
		/// 物理ピクセル位置の情報の座標を、System.Windows 単位に変換する
		/// </summary>
		/// <param name="source">PresentationSource</param>
		/// <param name="rect">物理ピクセル位置の情報の座標</param>
		/// <returns>System.Windows 位置に合わせた座標</returns>
		public static Rect ConvertFromDevicePixels(PresentationSource source, Rect rect)
		{
			if (source == null || source.CompositionTarget == null) return rect;
			Matrix matrix = source.CompositionTarget.TransformFromDevice;
			// Both corners are transformed, so the size is scaled along with the position.
			Point leftTop = matrix.Transform(rect.TopLeft);
			Point rightBottom = matrix.Transform(rect.BottomRight);
			return new Rect(leftTop, rightBottom);
		}

		/// <summary>
		/// System.Windows 位置情報の座標を物理ピクセル単位に変換する
		/// </summary>
		/// <param name="source">PresentationSource</param>
		/// <param name="point">System.Windows 位置の情報の座標</param>
		/// <returns>物理ピクセル位置に合わせた座標</returns>
		public static Point ConvertToDevicePixels(PresentationSource source, Point point)
		{
			if (source == null || source.CompositionTarget == null) return point;
			return source.CompositionTarget.TransformToDevice.Transform(point);
		}

		/// <summary>
		/// System.Windows 位置情報の座標を物理ピクセル単位に変換する
		/// </summary>
		/// <param name="source">PresentationSource</param>
		/// <param name="rect">System.Windows 位置の情報の座標</param>
		/// <returns>物理ピクセル位置に合わせた座標</returns>
		public static Rect ConvertToDevicePixels(PresentationSource source, Rect rect)
		{
			if (source == null || source.CompositionTarget == null) return rect;
			Matrix matrix = source.CompositionTarget.TransformToDevice;
			Point leftTop = matrix.Transform(rect.TopLeft);
			Point rightBottom = matrix.Transform(rect.BottomRight);
			return new Rect(leftTop, rightBottom);
		}

		#endregion // 物理ピクセル関連 メソッド
	}
}
