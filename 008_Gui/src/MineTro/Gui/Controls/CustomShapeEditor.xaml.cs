/*
 * Edits the corner styles of a shape, one CornerStyle per corner, and acts as a command source.
 * Toggle buttons pick the corner being edited, the combo box sets its CornerType and the slider
 * sets its Amount. Each edit replaces the held array with clones through SetCorners, redraws, then
 * runs the command with that array as the parameter. In the other direction, UpdateCanExecute asks
 * the command for its state and takes any differing array it returns. The editor listens to
 * CanExecuteChanged only while visible.
 */
namespace MineTro.Gui.Controls
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using System.Windows.Input;
	using System.Windows.Media;
	using Data.Styles;
	using Wpf;
	using Wpf.Controls;
	using System.Collections.Generic;
	using System.Linq;

	public partial class CustomShapeEditor : UserControl, ICommandSource
	{
		/// <summary>
		/// Corner types for which the slider is enabled, filled by the static constructor with
		/// Chamfered and Rounded.
		/// </summary>
		static readonly CornerType[] CornersWithAmount;
		/// <summary>
		/// Private copies of the four corner styles, null until a command first returns an array.
		/// </summary>
		CornerStyle[] corners;
		/// <summary>
		/// Set while the UI is changed from code, so that the slider and combo box handlers do not
		/// write back or execute the command.
		/// </summary>
		bool IgnoreToggleChange;
		/// <summary>
		/// Indexes in toggleButtons and images match corners: 0 top-left, 1 top-right, 2
		/// bottom-right, 3 bottom-left.
		/// </summary>
		List<ToggleButton> toggleButtons = new List<ToggleButton>();
		List<Image> images = new List<Image>();
		/// <summary>
		/// Preview image for each CornerType, looked up as a resource keyed by the enum name;
		/// FindResource throws if one is missing.
		/// </summary>
		Dictionary<CornerType, DrawingImage> images2 = new Dictionary<CornerType, DrawingImage>();
		int selected = -1;

		#region 构造函数
		public CustomShapeEditor()
		{
			this.InitializeComponent();
			this.toggleButtons.AddRange(new[] { this.topLeftButton, this.topRightButton, this.bottomRightButton, this.bottomLeftButton });
			this.images.AddRange(new[] { this.topLeftImage, this.topRightImage, this.bottomRightImage, this.bottomLeftImage });
			foreach (CornerType type in Enum.GetValues(typeof(CornerType)))
			{
				this.images2.Add(type, (DrawingImage)this.FindResource(type.ToString()));
			}

			this.IsVisibleChanged += this.CustomShapeEditor_IsVisibleChanged;

			//设置默认为第一个
			this.toggleButtons[0].IsChecked = true;
			this.selected = 0;
		}

		/// <summary>
		/// Attaching on show and detaching on hide keeps a hidden editor from reacting to the
		/// command; showing it also refreshes the enabled state and data at once.
		/// </summary>
		private void CustomShapeEditor_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (this.IsVisible)
			{
				this.HandleCanExecuteChangedHandler();
			}else
			{
				RemoveCommandChangedEvent();
			}
		}




		#endregion




		#region UI操作时的事件处理函数





		#region 角按钮点击
		/// <summary>
		/// Unchecks the other buttons and re-checks the clicked one, because a click on a checked
		/// ToggleButton would otherwise uncheck it and leave no corner selected.
		/// </summary>
		private void CornerButton_OnClick(object sender, RoutedEventArgs eventArgs)
		{
			ToggleButton item = sender as ToggleButton;
			foreach (ToggleButton button2 in this.toggleButtons)
			{
				if (ReferenceEquals(button2, item))
				{
					continue;
				}
				button2.IsChecked = false;
			}
			this.IgnoreToggleChange = true;
			this.selected = this.toggleButtons.IndexOf(item);
			item.IsChecked = true;
			this.UpdateUIFromData();
			this.IgnoreToggleChange = false;
		}
		#endregion


		#region 视图中选中的位置中的形状类型


		/// <summary>
		/// 选择形边
		/// </summary>
		private void SelectCornerType()
		{
			// Combo box items are TextBlocks whose Tag parses to a CornerType name; if no tag
			// matches, the selection is left unchanged.
			foreach (TextBlock item in this.cornerStyleCombobox.Items)
			{
				if (this.corners[this.selected].CornerType != ((CornerType)Enum.Parse(typeof(CornerType), item.Tag.ToString())))
				{
					continue;
				}
				this.cornerStyleCombobox.SelectedItem = item;
				break;
			}
		}

		#endregion



		#region 当滑动条变化的时候


		private void AmountSlider_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> eventArgs)
		{
			if (this.corners == null)
			{
				return;
			}
			if (this.IgnoreToggleChange)
			{
				return;
			}
			if (this.selected < 0)
			{
				return;
			}
			// Changes the selected style in place, then SetCorners swaps in fresh clones and
			// refreshes the UI before the command runs with them.
			CornerStyle style = this.corners[this.selected];
			double num = this.amountSlider.Value;
			style.Amount = num;
			this.SetCorners(this.corners);

			CommandTool.Execute(this);

		}

		#endregion




		#region 当Combobox变化的时候


		private void CornerStyleCombobox_OnSelectionChanged(object sender, SelectionChangedEventArgs eventArgs)
		{
			if (!this.IgnoreToggleChange)
			{
				if (this.selected < 0)
				{
					return;
				}
				CornerType newType = (CornerType)Enum.Parse(typeof(CornerType), ((TextBlock)this.cornerStyleCombobox.SelectedItem).Tag.ToString());
				this.corners[this.selected].CornerType = newType;

				this.SetCorners(this.corners);

				CommandTool.Execute(this);
			}
		}
		#endregion
		#endregion

		#region 界面刷新
		/// <summary>
		/// Assumes exactly four corners. The IgnoreToggleChange flag makes the ValueChanged and
		/// SelectionChanged events raised here return early, and the finally block clears it even
		/// if an update throws.
		/// </summary>
		void UpdateUIFromData()
		{
			if (corners == null)
				return;
			this.IgnoreToggleChange = true;
			try
			{
				for (int i = 0; i < 4; i++)
				{
					var style = this.corners[i];
					this.images[i].Source = images2[style.CornerType];
				}
				this.amountSlider.Value = this.corners[this.selected].Amount;
				// For example, if the selected corner is Rounded the slider is enabled; for any
				// type outside CornersWithAmount it is disabled.
				if (this.selected >= 0 && CornersWithAmount.Contains(this.corners[this.selected].CornerType))
				{
					this.amountSlider.IsEnabled = true;
				}
				else
				{
					this.amountSlider.IsEnabled = false;
				}
				this.SelectCornerType();
			}finally
			{
				this.IgnoreToggleChange = false;
			}
		}

		#endregion


		#region 数据
		/// <summary>
		/// 设置4个角的信息
		/// </summary>
		/// <param name="corners"></param>
		void SetCorners(CornerStyle[] corners)
		{
			if (corners == null)
			{
				return;
			}
			// Cloning the first four entries means later edits never change the caller's array; a
			// null argument keeps the current state.
			this.corners = (new CornerStyle[] { corners[0].Clone(), corners[1].Clone(), corners[2].Clone(), corners[3].Clone() });
			UpdateUIFromData();
		}



		#endregion






		#region 属性白话相关代码
		/// <summary>
		/// 命令
		/// </summary>
		private ICommand _command;

		/// <summary>
		/// CanExecuteChanged事件处理委托
		/// </summary>
		private EventHandler canExecuteChanged;

		/// <summary>
		/// 是否正在更新可用状态
		/// </summary>
		private bool isEnabledUpdating;

		#region 命令相关

		/// <summary>
		/// 命令标识符
		/// </summary>
		public static readonly DependencyProperty CommandProperty =
			DependencyProperty.Register("Command", typeof(ICommand), typeof(CustomShapeEditor),
			new PropertyMetadata((ICommand)null,
			new PropertyChangedCallback(OnCommandPropertyChanged)));

		/// <summary>
		/// 命令属性
		/// </summary>
		public ICommand Command
		{
			get { return (ICommand)GetValue(CommandProperty); }
			set { SetValue(CommandProperty, value); }
		}

		/// <summary>
		/// 命令属性改变时触发的事件
		/// </summary>
		/// <param name="d">依赖对象</param>
		/// <param name="e">属性改变事件参数</param>
		private static void OnCommandPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			CustomShapeEditor c = (CustomShapeEditor)d;
			c.OnCommandChanged((ICommand)e.OldValue, (ICommand)e.NewValue);
		}

		/// <summary>
		/// 路由命令改变事件
		/// </summary>
		public event RoutedPropertyChangedEventHandler<ICommand> CommandChanged
		{
			add { AddHandler(CommandChangedEvent, value); }
			remove { RemoveHandler(CommandChangedEvent, value); }
		}

		/// <summary>
		/// 路由命令改变事件标识符
		/// </summary>
		public static readonly RoutedEvent CommandChangedEvent = EventManager.RegisterRoutedEvent(
			"CommandChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<ICommand>), typeof(CustomShapeEditor));

		/// <summary>
		/// 触发路由命令改变事件
		/// </summary>
		/// <param name="oldValue">命令旧值</param>
		/// <param name="newValue">命令新值</param>
		protected virtual void OnCommandChanged(ICommand oldValue, ICommand newValue)
		{
			RoutedPropertyChangedEventArgs<ICommand> e = new RoutedPropertyChangedEventArgs<ICommand>(oldValue, newValue);
			e.RoutedEvent = CommandChangedEvent;
			RaiseEvent(e);

			// The delegate is created on first use and dropped when the command becomes null, so
			// the next non-null command recreates it. Detaching runs before _command changes, so
			// it comes off the old command.
			if (canExecuteChanged == null)
			{
				canExecuteChanged = new EventHandler(CanExecuteChangedHandler);
			}
			RemoveCommandChangedEvent();
			_command = newValue;
			if (_command == null)
			{
				canExecuteChanged = null;
			}
			if (IsVisible)
			{
				HandleCanExecuteChangedHandler();
			}
		}
		/// <summary>
		/// 处理当目标控件CanExecute状态改变时的函数
		/// </summary>
		private void HandleCanExecuteChangedHandler()
		{
			ICommand newValue = _command;
			if (newValue != null)
			{
				newValue.CanExecuteChanged += canExecuteChanged;
			}
			UpdateCanExecute();
		}

		/// <summary>
		/// 移除命令的CanExecuteChanged事件处理
		/// </summary>
		private void RemoveCommandChangedEvent()
		{
				if (_command != null)
				{
					_command.CanExecuteChanged -= canExecuteChanged;
				}
		}

		/// <summary>
		/// 当目标控件CanExecute状态改变时的处理函数，直接调用UpdateCanExecute()
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void CanExecuteChangedHandler(object sender, EventArgs e)
		{
			UpdateCanExecute();
		}

		/// <summary>
		/// 更新按钮的可用状态
		/// </summary>
		protected virtual void UpdateCanExecute()
		{
			// Calls made while an update is already running return at once, which stops recursion
			// if the command's checks call back here.
			if (isEnabledUpdating)
			{
				return;
			}
			// Reads the Command property rather than _command; with no command the editor is
			// simply enabled.
			ICommand command = this.Command;
			if (command == null)
			{
				this.IsEnabled = true;
			}
			else
			{
				try
				{
					this.isEnabledUpdating = true;
					// The command sees the current corners and may put an array in ReturnValue.
					// Anything that is not a CornerStyle[] becomes null, and if corners is set,
					// SetCorners(null) then leaves the state untouched.
					CommandCanExecuteParameter eventArgs = new CommandCanExecuteParameter(this.CommandParameter);
					bool enabled = CommandTool.CanExecute(this, eventArgs);
					this.IsEnabled = enabled;
					var newParameter = eventArgs.ReturnValue as CornerStyle[];
					if (!ArrayEquals(newParameter, corners))
					{
						this.SetCorners(newParameter);
					}
					this.amountSlider.UndoSource = eventArgs.UndoSource;
				}
				finally
				{
					isEnabledUpdating = false;
				}
			}
		}

		/// <summary>
		/// Equal when both references match, including both null, or when every entry has the same
		/// CornerType and Amount. An unchanged array from the command therefore causes no re-clone
		/// or redraw.
		/// </summary>
		bool ArrayEquals(CornerStyle[] o1, CornerStyle[] o2)
		{
			if (o1 == o2)
				return true;
			if (o1 == null || o2 == null)
				return false;
			if (o1.Length != o2.Length)
				return false;
			for (int i = 0; i < o1.Length; i++)
			{
				if (o1[i].CornerType != o2[i].CornerType)
					return false;
				if (o1[i].Amount != o2[i].Amount)
					return false;
			}
			return true;
		}
		#endregion

		#region ICommandSource
		/// <summary>
		/// 绑定命令目标控件
		/// </summary>
		public IInputElement CommandTarget
		{
			get { return (IInputElement)GetValue(CommandTargetProperty); }
			set { SetValue(CommandTargetProperty, value); }
		}

		/// <summary>
		/// 绑定命令属性
		/// </summary>
		public static readonly DependencyProperty CommandTargetProperty =
			DependencyProperty.Register("CommandTarget", typeof(IInputElement), typeof(CustomShapeEditor),
			new PropertyMetadata((IInputElement)null,
			new PropertyChangedCallback(CommandTargetChanged)));

		/// <summary>
		/// 绑定命令属性改变时触发的事件
		/// </summary>
		/// <param name="d">依赖对象</param>
		/// <param name="e">属性改变事件参数</param>
		private static void CommandTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			CustomShapeEditor c = (CustomShapeEditor)d;
			c.UpdateCanExecute();
		}



		/// <summary>
		/// 命令参数
		/// </summary>
		public object CommandParameter
		{
			// Hands out the live array, not a copy; SetCorners replaces it on each edit.
			get
			{
				return this.corners;
			}
		}
		#endregion


		#endregion



		static CustomShapeEditor()
		{
			var cornersWithAmount = new CornerType[2];
			cornersWithAmount[0] = CornerType.Chamfered;
			cornersWithAmount[1] = CornerType.Rounded;
			CornersWithAmount = cornersWithAmount;
		}
	}
}
