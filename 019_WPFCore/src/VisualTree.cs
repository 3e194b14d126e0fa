/*
 * Walks the WPF visual tree to find the nearest matching ancestor or the first matching
 * descendant. Matching is either exact type equality or assignability. Each generic overload
 * forwards to its Type-based counterpart and casts the result with as. The includeNode overloads
 * test the starting node themselves and then defer to the two-argument search.
 */
using System.Windows;
using System.Windows.Media;
using System;

namespace WELTETIX.WPFCore
{
	public class VisualTree
	{
		#region FindAssignableParent

		public static T FindAssignableParent<T>(DependencyObject node, bool includeNode) where T : DependencyObject {
			return FindAssignableParent(node, typeof(T), includeNode) as T;
		}
		/// <summary>
		/// A null node skips the self-test and reaches the two-argument overload, which returns
		/// null.
		/// </summary>
		public static DependencyObject FindAssignableParent(DependencyObject node, Type type, bool includeNode) {
			if (null != node) {
				if (includeNode) {
					if (type.IsAssignableFrom(node.GetType())) {
						return node;
					}
				}
			}
			return FindAssignableParent(node, type);
		}

		public static T FindAssignableParent<T>(DependencyObject node) where T : DependencyObject {
			return FindAssignableParent(node, typeof(T)) as T;
		}

		/// <summary>
		/// The loop moves to the parent before testing, so the starting node itself is never
		/// matched. Reaching the root returns null. For a Button inside a Grid, asking for Panel
		/// returns the Grid, because Grid derives from Panel.
		/// </summary>
		public static DependencyObject FindAssignableParent(DependencyObject node, Type type) {
			if (null == node) {
				return null;
			}

			do {
				node = VisualTreeHelper.GetParent(node);
			} while (null != node && !type.IsAssignableFrom(node.GetType()));

			return node;
		}
		#endregion

		#region FindParent

		public static T FindParent<T>(DependencyObject node, bool includeNode) where T : DependencyObject {
			return FindParent(node, typeof(T), includeNode) as T;
		}
		public static DependencyObject FindParent(DependencyObject node, Type type, bool includeNode) {
			if (null != node) {
				if (includeNode) {
					if (type == node.GetType()) {
						return node;
					}
				}
			}
			return FindParent(node, type);
		}

		public static T FindParent<T>(DependencyObject node) where T : DependencyObject {
			return FindParent(node, typeof(T)) as T;
		}

		/// <summary>
		/// Requires exact type equality, so in the same Button-in-Grid case, asking for Panel skips
		/// the Grid and keeps climbing.
		/// </summary>
		public static DependencyObject FindParent(DependencyObject node, Type type) {
			if (null == node) {
				return null;
			}

			do {
				node = VisualTreeHelper.GetParent(node);
			} while (null != node && type != node.GetType());

			return node;
		}
		#endregion

		#region FindAssignableChild

		public static T FindAssignableChild<T>(DependencyObject node, bool includeNode) where T : DependencyObject {
			return FindAssignableChild(node, typeof(T), includeNode) as T;
		}
		/// <summary>
		/// There is no null check, so a null node throws. Children are searched with the
		/// two-argument overload, which does test each child itself.
		/// </summary>
		public static DependencyObject FindAssignableChild(DependencyObject node, Type type, bool includeNode) {
			if (includeNode &&type.IsAssignableFrom(node.GetType())) {
				return node;
			}
			for (int count = 0; count < VisualTreeHelper.GetChildrenCount(node); count++) {
				DependencyObject result = FindAssignableChild(VisualTreeHelper.GetChild(node, count), type);
				if (null != result) {
					return result;
				}
			}
			return null;
		}

		public static T FindAssignableChild<T>(DependencyObject node) where T : DependencyObject {
			return FindAssignableChild(node, typeof(T)) as T;
		}

		/// <summary>
		/// Unlike the ancestor search, this overload tests the starting node first and can return
		/// it. The search is depth-first in child order and returns the first match found.
		/// </summary>
		public static DependencyObject FindAssignableChild(DependencyObject node, Type type) {			
			if (type.IsAssignableFrom(node.GetType())) {				
				return node;
			}
			for (int count = 0; count < VisualTreeHelper.GetChildrenCount(node); count++) {
				DependencyObject child = VisualTreeHelper.GetChild(node, count);
				DependencyObject result = FindAssignableChild(child, type);

				if (null != result) {
					return result;
				}
			}
			return null;
		}

		#endregion

		#region FindChild

		public static T FindChild<T>(DependencyObject node, bool includeNode) where T : DependencyObject {
			return FindChild(node, typeof(T), includeNode) as T;
		}
		/// <summary>
		/// Same depth-first walk as FindAssignableChild, but a derived type does not count as a
		/// match.
		/// </summary>
		public static DependencyObject FindChild(DependencyObject node, Type type, bool includeNode) {
			if (includeNode && type == node.GetType()) {
				return node;
			}
			for (int count = 0; count < VisualTreeHelper.GetChildrenCount(node); count++) {
				DependencyObject result = FindChild(VisualTreeHelper.GetChild(node, count), type);
				if (null != result) {
					return result;
				}
			}
			return null;
		}

		public static T FindChild<T>(DependencyObject node) where T : DependencyObject {
			return FindChild(node, typeof(T)) as T;
		}

		/// <summary>
		/// Tests the node itself before its children, so the starting node is returned when its
		/// type matches exactly.
		/// </summary>
		public static DependencyObject FindChild(DependencyObject node, Type type) {
			if (type == node.GetType()) {
				return node;
			}

			for (int count = 0; count < VisualTreeHelper.GetChildrenCount(node); count++) {
				DependencyObject child = VisualTreeHelper.GetChild(node, count);
				DependencyObject result = FindChild(child, type);

				if (null != result) {
					return result;
				}
			}

			return null;
		}
		#endregion
	}
}
