using System;
using System.Collections;

namespace garnoTra.Controls
{
	/// <summary>
	/// A typed list of DeviceListItem in display order. It does not maintain each item's Index.
	/// </summary>
	public class DeviceListItemCollection : System.Collections.CollectionBase
	{
			#region 重写的方法
			public System.Type ItemType
			{
				get
				{
					return typeof (DeviceListItem);
				}
			}
			#endregion

			#region 添加和移除对象
			/// <summary>
			/// 往集合中添加一个 DeviceListItem
			/// </summary>
			/// <param name="oCln"></param>
			/// <returns></returns>
			public DeviceListItem Add(DeviceListItem oCln)
			{
				this.List.Add(oCln);
				return oCln;
			}

			/// <summary>
			/// 往指定的位置添加 DeviceListItem
			/// </summary>
			/// <param name="oGroup"></param>
			/// <param name="nPos"></param>
			/// <returns></returns>
			public DeviceListItem Add(DeviceListItem oGroup,int nPos)
			{
				// Insert and AddRange write to InnerList directly and skip CollectionBase's
				// OnInsert hooks, unlike Add and Remove, which go through List.
				this.InnerList.Insert(nPos,oGroup);
				return oGroup;
			}

			/// <summary>
			/// 将一个 DeviceListItem 从集合中移除
			/// </summary>
			/// <param name="oCln"></param>
			/// <returns></returns>
			public DeviceListItem Remove(DeviceListItem oCln)
			{
				// Through List, removing an item that is not in the collection throws
				// ArgumentException.
				this.List.Remove(oCln);
				return oCln;
			}

			/// <summary>
			/// 返回指定的 DeviceListItem 是否存在集合中
			/// </summary>
			/// <param name="oCln"></param>
			/// <returns></returns>
			public bool Contains(DeviceListItem oCln)
			{
				return this.List.Contains(oCln);
			}

			/// <summary>
			/// 按顺序索引　获取和设置集合中由 index 指定的元素
			/// </summary>
			public DeviceListItem this[int i]
			{
				get
				{
					return (DeviceListItem)this.List[i];
				}
				set
				{
					this.List[i] = value;
				}
			}

			/// <summary>
			/// 将数组中的元素添加到当前集合中
			/// </summary>
			/// <param name="clns"></param>
			public void AddRange(DeviceListItem[] clns)
			{
				// A null array is ignored.
				if(clns != null)
				{
					this.InnerList.AddRange(clns);
				}
			}
			#endregion

			#region 集合的遍历
			/// <summary>
			/// 遍历集合
			/// </summary>
			/// <returns></returns>
			public DeviceListItem[] GetValues()
			{
				// Returns a copy, so changes to the array do not affect the collection.
				DeviceListItem[] ps = new DeviceListItem[this.List.Count];
				this.InnerList.CopyTo(ps);
				return ps;
			}
			#endregion

	}
}
