/*
 * Keeps a task-detail panel under each topic in step with that topic's task data. The constructor
 * subscribes to topic-visual initialization. Each eligible visual is refreshed at once, and a
 * property-change handler refreshes it again later; that handler is removed when the visual is
 * disposed. A refresh compares five task properties with their defaults. It then creates or
 * updates the owner's panel with the names that changed, or removes all of the owner's panels when
 * none did.
 */
using System;
using System.Linq;

using System.Collections.Generic;
using System.ComponentModel;
using MineTro.Extensibility;
using MineTro.Data;
using MineTro.Data.ProjectManagement;
using MineTro.Wpf;
using System.Reflection;

namespace MineTro.ProjectManagement.OnTopicUI
{
	public class OnTopicUIController
	{
		IApplicationContext applicationContext;
		IPlugin owner;

		IApplicationContext ApplicationContext
		{
			get { return applicationContext; }
			set { applicationContext = value; }
		}

		IPlugin Owner
		{
			get { return owner; }
			set { owner = value; }
		}

		public OnTopicUIController(IPlugin owner, IApplicationContext applicationContext)
		{
			Owner = owner;
			ApplicationContext = applicationContext;
			ApplicationContext.InitializeTopicNodeVisual += HandleInitializeTopicNodeVisual;
		}

		void HandleInitializeTopicNodeVisual(object sender, TopicNodeVisualEventArgs e)
		{
			var visual = e.Visual;
			var topic = e.Visual.TopicNode.Topic as Topic;

			// Boundaries, shapes and visuals whose topic is not a Topic get neither a panel nor a
			// handler.
			if (visual.TopicNode.IsBoundary
			    || visual.TopicNode.IsShape
			    || topic == null)
				return;

			// The handler ignores which property changed and checks all five again, so any
			// task-data change can add, update or remove the panel.
			PropertyChangedEventHandler handler = delegate(object s, PropertyChangedEventArgs arg)
			{
				ShowTaskDetailsForNode(visual);
			};
			ShowTaskDetailsForNode(visual);
			topic.TaskData.PropertyChanged += handler;
			// Detaching on Disposing stops the task data from keeping a reference to the handler,
			// and through it to the visual, after the visual is gone.
			e.Visual.Disposing += delegate(object s, EventArgs arg)
			{
				topic.TaskData.PropertyChanged -= handler;
			};
		}

		void ShowTaskDetailsForNode(ITopicNodeVisual vis)
		{
			var topic = vis.TopicNode.Topic as Topic;
			if (topic == null)
				return;
			var changedProperties = ChangedTaskProperties(topic.TaskData);
			var panels = vis.GetPluginPanels(Owner);
			if (changedProperties.Count > 0) {
				TaskDetailPanel panel;
				// Only the first of the owner's panels is reused, and a new one is created only
				// when the owner has none.
				if (panels.Count() == 0) {
					panel = new TaskDetailPanel(ApplicationContext, topic.TaskData);
					vis.AddPluginPanel(Owner, panel, PluginPanelLocation.Bottom);
				} else {
					panel = panels.First().Element as TaskDetailPanel;
				}
				panel.ModifyPropertiesBeShown(changedProperties);
			} else {
				if (panels != null) {
					// Copying first means that removing panels does not change the sequence being
					// enumerated.
					var panelsCopy = new List<IPluginPanel>(panels);
					foreach (var panel in panelsCopy) {
						panel.Remove();
					}
				}
			}
		}

		/// <summary>
		/// Collects the names of properties whose value differs from the metadata default, or from
		/// the type default when the metadata sets none. With a null default, a null value or an
		/// empty array counts as unchanged, while an array with one element adds that property's
		/// name.
		/// </summary>
		List<string> ChangedTaskProperties(TaskData task)
		{
			var taskPropertyArray = new [] {
				TaskData.DurationProperty,
				TaskData.DurationUnitProperty,
				TaskData.StartTimeProperty,
				TaskData.EndTimeProperty,
				TaskData.AssignedResourcesProperty,
			};

			var result = new List<string>();
			foreach (var property in taskPropertyArray) {
				var taskvalue = GetTaskPropertyValue(property, task);
				var defaultvalue = property.PropertyMetadata != null && property.PropertyMetadata.DefaultValueSet ? property.PropertyMetadata.DefaultValue : property.Type.GetDefaultValue();
				if (defaultvalue != null) {
					if (!(defaultvalue.Equals(taskvalue)))
						result.Add(property.Name);
				} else if (taskvalue is Array) {
					var array = taskvalue as Array;
					if (array.Length > 0)
						result.Add(property.Name);
				} else {
					if (taskvalue != null)
						result.Add(property.Name);
				}
			}
			return result;
		}

		object GetTaskPropertyValue(AttachedProperty property, TaskData task)
		{
			// Reads the value through the attached property itself, as the task stores it (the
			// property's registered name is not a CLR property name of TaskData).
			var getValue = typeof(AttachedObject).GetMethod("GetValue", BindingFlags.NonPublic | BindingFlags.Instance);
			return getValue.MakeGenericMethod(property.Type).Invoke(task, new object[] { property });
		}
	}
}
