namespace Brarovo.CashServer.ServiceControl
{
    partial class ServiceControl
    {
        private global::System.ComponentModel.IContainer components;
        private global::System.Windows.Forms.NotifyIcon notifyIcon;
        private global::System.Windows.Forms.ContextMenuStrip contextMenuTrayIcon;
        private global::System.Windows.Forms.ToolStripMenuItem serviceToolsToolStripMenuItem;
        private global::System.Windows.Forms.ToolStripMenuItem braratroCardOperationsToolStripMenuItem;
        private global::System.Windows.Forms.ToolStripMenuItem braratroCardForceSynchronizeToolStripMenuItem;
        private global::System.Windows.Forms.ToolStripMenuItem braratroCardShowDiagnosticsToolStripMenuItem;
        private global::System.Windows.Forms.ToolStripMenuItem emergencyOperationsToolStripMenuItem;
        private global::System.Windows.Forms.ToolStripMenuItem manualResetLocksToolStripMenuItem;
        private global::System.Windows.Forms.ToolStripMenuItem cafeSessionEmergencyCloseToolStripMenuItem;
        private global::System.Windows.Forms.ToolStripMenuItem allowEditOrderWithFiscalizationErrorToolStripMenuItem;
        private global::System.Windows.Forms.ToolStripMenuItem disallowEditOrderWithFiscalizationErrorToolStripMenuItem;
        private global::System.Windows.Forms.ToolStripMenuItem exportOrdersToolStripMenuItem;
        private global::System.Windows.Forms.ToolStripMenuItem exportCommonOrdersToolStripMenuItem;
        private global::System.Windows.Forms.ToolStripMenuItem exportOpenCommonOrdersToolStripMenuItem;
        private global::System.Windows.Forms.ToolStripMenuItem exportClosedCommonOrdersToolStripMenuItem;
        private global::System.Windows.Forms.ToolStripMenuItem exportDeliveryOrdersToolStripMenuItem;
        private global::System.Windows.Forms.ToolStripMenuItem exportOpenDeliveryOrdersToolStripMenuItem;
        private global::System.Windows.Forms.ToolStripMenuItem exportClosedDeliveryOrdersToolStripMenuItem;
        private global::System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private global::System.Windows.Forms.ToolStripMenuItem registerTerminalToolStripMenuItem;
        private global::System.Windows.Forms.ToolStripSeparator toolStripSeparator;
        private global::System.Windows.Forms.ToolStripMenuItem startServiceToolStripMenuItem;
        private global::System.Windows.Forms.ToolStripMenuItem stopServiceToolStripMenuItem;
        private global::System.Windows.Forms.ToolStripMenuItem resetTerminalSynchronizationToolStripMenuItem;
        private global::System.Windows.Forms.ToolStripMenuItem pluginsStripMenuItem;

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuTrayIcon = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.registerTerminalToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.resetTerminalSynchronizationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.startServiceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.stopServiceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.serviceToolsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.braratroCardOperationsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.braratroCardForceSynchronizeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.braratroCardShowDiagnosticsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.emergencyOperationsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cafeSessionEmergencyCloseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.manualResetLocksToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.allowEditOrderWithFiscalizationErrorToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.disallowEditOrderWithFiscalizationErrorToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exportOrdersToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exportCommonOrdersToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exportOpenCommonOrdersToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exportClosedCommonOrdersToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exportDeliveryOrdersToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exportOpenDeliveryOrdersToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exportClosedDeliveryOrdersToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pluginsStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuTrayIcon.SuspendLayout();
            this.SuspendLayout();
            // 
            // notifyIcon
            // 
            this.notifyIcon.ContextMenuStrip = this.contextMenuTrayIcon;
            this.notifyIcon.Text = "ServiceControl";
            this.notifyIcon.Visible = true;
            // 
            // contextMenuTrayIcon
            // 
            this.contextMenuTrayIcon.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.registerTerminalToolStripMenuItem,
            this.resetTerminalSynchronizationToolStripMenuItem,
            this.pluginsStripMenuItem,
            this.exportOrdersToolStripMenuItem,
            this.serviceToolsToolStripMenuItem,
            this.startServiceToolStripMenuItem,
            this.stopServiceToolStripMenuItem,
            this.toolStripSeparator,
            this.exitToolStripMenuItem});
            this.contextMenuTrayIcon.Name = "contextMenuTrayIcon";
            this.contextMenuTrayIcon.Size = new System.Drawing.Size(232, 142);
            this.contextMenuTrayIcon.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuTrayIcon_Opening);
            // 
            // registerTerminalToolStripMenuItem
            // 
            this.registerTerminalToolStripMenuItem.Image = global::Brarovo.CashServer.ServiceControl.Properties.Resources.Register;
            this.registerTerminalToolStripMenuItem.Name = "registerTerminalToolStripMenuItem";
            this.registerTerminalToolStripMenuItem.Size = new System.Drawing.Size(231, 22);
            this.registerTerminalToolStripMenuItem.Text = "Зарегистрировать терминал";
            this.registerTerminalToolStripMenuItem.Click += new System.EventHandler(this.registerTerminalToolStripMenuItem_Click);
            // 
            // resetTerminalSynchronizationToolStripMenuItem
            // 
            this.resetTerminalSynchronizationToolStripMenuItem.Name = "resetTerminalSynchronizationToolStripMenuItem";
            this.resetTerminalSynchronizationToolStripMenuItem.Size = new System.Drawing.Size(231, 22);
            this.resetTerminalSynchronizationToolStripMenuItem.Text = "Восстановить данные";
            this.resetTerminalSynchronizationToolStripMenuItem.Visible = false;
            this.resetTerminalSynchronizationToolStripMenuItem.Click += new System.EventHandler(this.resetTerminalSynchronizationToolStripMenuItem_Click);
            // 
            // startServiceToolStripMenuItem
            // 
            this.startServiceToolStripMenuItem.Image = global::Brarovo.CashServer.ServiceControl.Properties.Resources.Start;
            this.startServiceToolStripMenuItem.Name = "startServiceToolStripMenuItem";
            this.startServiceToolStripMenuItem.Size = new System.Drawing.Size(231, 22);
            this.startServiceToolStripMenuItem.Text = "Запустить";
            this.startServiceToolStripMenuItem.Click += new System.EventHandler(this.startServiceToolStripMenuItem_Click);
            // 
            // stopServiceToolStripMenuItem
            // 
            this.stopServiceToolStripMenuItem.Image = global::Brarovo.CashServer.ServiceControl.Properties.Resources.Stop;
            this.stopServiceToolStripMenuItem.Name = "stopServiceToolStripMenuItem";
            this.stopServiceToolStripMenuItem.Size = new System.Drawing.Size(231, 22);
            this.stopServiceToolStripMenuItem.Text = "Остановить";
            this.stopServiceToolStripMenuItem.Click += new System.EventHandler(this.stopServiceToolStripMenuItem_Click);
            // 
            // serviceToolsToolStripMenuItem
            // 
            this.serviceToolsToolStripMenuItem.Name = "serviceToolsToolStripMenuItem";
            this.serviceToolsToolStripMenuItem.Size = new System.Drawing.Size(231, 22);
            this.serviceToolsToolStripMenuItem.Text = "Сервисные инструменты";
            this.serviceToolsToolStripMenuItem.DropDownItems.AddRange(new[]
                                                               {
                                                                   this.braratroCardOperationsToolStripMenuItem,
                                                                   this.emergencyOperationsToolStripMenuItem
                                                               });
            // 
            // braratroCardOperationsToolStripMenuItem
            // 
            this.braratroCardOperationsToolStripMenuItem.Name = "braratroCardOperationsToolStripMenuItem";
            this.braratroCardOperationsToolStripMenuItem.Size = new System.Drawing.Size(231, 22);
            this.braratroCardOperationsToolStripMenuItem.Text = "braratroCARD";
            this.braratroCardOperationsToolStripMenuItem.DropDownItems.AddRange(new[]
                                                                     {
                                                                         this.braratroCardForceSynchronizeToolStripMenuItem,
                                                                         this.braratroCardShowDiagnosticsToolStripMenuItem
                                                                     });
            // 
            // braratroCardForceSynchronizeToolStripMenuItem
            // 
            this.braratroCardForceSynchronizeToolStripMenuItem.Name = "braratroCardForceSynchronizeToolStripMenuItem";
            this.braratroCardForceSynchronizeToolStripMenuItem.Size = new System.Drawing.Size(231, 22);
            this.braratroCardForceSynchronizeToolStripMenuItem.Text = "Принудительная синхонизация";
            this.braratroCardForceSynchronizeToolStripMenuItem.Click += new System.EventHandler(this.braratroCardForceSynchronizeToolStripMenuItem_Click);
            // 
            // braratroCardShowDiagnosticsToolStripMenuItem
            // 
            this.braratroCardShowDiagnosticsToolStripMenuItem.Name = "braratroCardShowDiagnosticsToolStripMenuItem";
            this.braratroCardShowDiagnosticsToolStripMenuItem.Size = new System.Drawing.Size(231, 22);
            this.braratroCardShowDiagnosticsToolStripMenuItem.Text = "Диагностика подключения";
            this.braratroCardShowDiagnosticsToolStripMenuItem.Click += new System.EventHandler(this.braratroCardShowDiagnosticsToolStripMenuItem_Click);
            // 
            // emergencyOperationsToolStripMenuItem
            // 
            this.emergencyOperationsToolStripMenuItem.Name = "emergencyOperationsToolStripMenuItem";
            this.emergencyOperationsToolStripMenuItem.Size = new System.Drawing.Size(231, 22);
            this.emergencyOperationsToolStripMenuItem.Text = Front.Localization.Resources.AdditionalOperationsLocalResources.EmergencyOps;
            this.emergencyOperationsToolStripMenuItem.DropDownItems.AddRange(new[]
                                                                      {
                                                                        this.cafeSessionEmergencyCloseToolStripMenuItem,
                                                                        this.manualResetLocksToolStripMenuItem,
                                                                        this.allowEditOrderWithFiscalizationErrorToolStripMenuItem,
                                                                        this.disallowEditOrderWithFiscalizationErrorToolStripMenuItem
                                                                      });
            // 
            // manualResetLocksToolStripMenuItem
            // 
            this.manualResetLocksToolStripMenuItem.Name = "ResetLocksToolStripMenuItem";
            this.manualResetLocksToolStripMenuItem.Size = new System.Drawing.Size(231, 22);
            this.manualResetLocksToolStripMenuItem.Text = Front.Localization.Resources.EmergencyOperationsLocalResources.ManualResetLocks;
            this.manualResetLocksToolStripMenuItem.Click += new System.EventHandler(this.manualResetLocksToolStripMenuItem_Click);
            // 
            // allowEditOrderWithFiscalizationErrorToolStripMenuItem
            // 
            this.allowEditOrderWithFiscalizationErrorToolStripMenuItem.Name = "allowEditOrderWithFiscalizationErrorToolStripMenuItem";
            this.allowEditOrderWithFiscalizationErrorToolStripMenuItem.Size = new System.Drawing.Size(231, 22);
            this.allowEditOrderWithFiscalizationErrorToolStripMenuItem.Text = "Разрешить работу с заказами при ошибках ФР";
            this.allowEditOrderWithFiscalizationErrorToolStripMenuItem.Click += new System.EventHandler(this.allowEditOrderWithFiscalizationErrorToolStripMenuItem_Click);
            // 
            // disallowEditOrderWithFiscalizationErrorToolStripMenuItem
            // 
            this.disallowEditOrderWithFiscalizationErrorToolStripMenuItem.Name = "disallowEditOrderWithFiscalizationErrorToolStripMenuItem";
            this.disallowEditOrderWithFiscalizationErrorToolStripMenuItem.Size = new System.Drawing.Size(231, 22);
            this.disallowEditOrderWithFiscalizationErrorToolStripMenuItem.Text = "Запретить работу с заказами при ошибках ФР";
            this.disallowEditOrderWithFiscalizationErrorToolStripMenuItem.Visible = false;
            this.disallowEditOrderWithFiscalizationErrorToolStripMenuItem.Click += new System.EventHandler(this.disallowEditOrderWithFiscalizationErrorToolStripMenuItem_Click);
            // 
            // cafeSessionEmergencyCloseToolStripMenuItem
            // 
            this.cafeSessionEmergencyCloseToolStripMenuItem.Name = "cafeSessionEmergencyCloseToolStripMenuItem";
            this.cafeSessionEmergencyCloseToolStripMenuItem.Size = new System.Drawing.Size(231, 22);
            this.cafeSessionEmergencyCloseToolStripMenuItem.Text = Front.Localization.Resources.EmergencyOperationsLocalResources.CafeSessionCloseOperationName;
            this.cafeSessionEmergencyCloseToolStripMenuItem.Click += new System.EventHandler(this.cafeSessionEmergencyCloseToolStripMenuItem_Click);
            // 
            // exportOrdersToolStripMenuItem
            // 
            this.exportOrdersToolStripMenuItem.Name = "exportOrdersToolStripMenuItem";
            this.exportOrdersToolStripMenuItem.Size = new System.Drawing.Size(231, 22);
            this.exportOrdersToolStripMenuItem.Text = "Экспортировать заказы";
            this.exportOrdersToolStripMenuItem.DropDownItems.AddRange(new[]
                                                                      {
                                                                          this.exportCommonOrdersToolStripMenuItem,
                                                                          this.exportDeliveryOrdersToolStripMenuItem
                                                                      });
            // 
            // exportCommonOrdersToolStripMenuItem
            // 
            this.exportCommonOrdersToolStripMenuItem.Name = "exportCommonOrdersToolStripMenuItem";
            this.exportCommonOrdersToolStripMenuItem.Size = new System.Drawing.Size(231, 22);
            this.exportCommonOrdersToolStripMenuItem.Text = "Обычные заказы";
            this.exportCommonOrdersToolStripMenuItem.DropDownItems.AddRange(new[]
                                                                      {
                                                                          this.exportOpenCommonOrdersToolStripMenuItem,
                                                                          this.exportClosedCommonOrdersToolStripMenuItem
                                                                      });
            // 
            // exportOpenCommonOrdersToolStripMenuItem
            // 
            this.exportOpenCommonOrdersToolStripMenuItem.Name = "exportOpenCommonOrdersToolStripMenuItem";
            this.exportOpenCommonOrdersToolStripMenuItem.Size = new System.Drawing.Size(231, 22);
            this.exportOpenCommonOrdersToolStripMenuItem.Text = "Открытые";
            this.exportOpenCommonOrdersToolStripMenuItem.Click += new System.EventHandler(this.exportOpenCommonOrdersToolStripMenuItem_Click);
            // 
            // exportClosedCommonOrdersToolStripMenuItem
            // 
            this.exportClosedCommonOrdersToolStripMenuItem.Name = "exportClosedCommonOrdersToolStripMenuItem";
            this.exportClosedCommonOrdersToolStripMenuItem.Size = new System.Drawing.Size(231, 22);
            this.exportClosedCommonOrdersToolStripMenuItem.Text = "Закрытые";
            this.exportClosedCommonOrdersToolStripMenuItem.Click += new System.EventHandler(this.exportClosedCommonOrdersToolStripMenuItem_Click);
            // 
            // exportDeliveryOrdersToolStripMenuItem
            // 
            this.exportDeliveryOrdersToolStripMenuItem.Name = "exportDeliveryOrdersToolStripMenuItem";
            this.exportDeliveryOrdersToolStripMenuItem.Size = new System.Drawing.Size(231, 22);
            this.exportDeliveryOrdersToolStripMenuItem.Text = "Доставочные заказы";
            this.exportDeliveryOrdersToolStripMenuItem.DropDownItems.AddRange(new[]
                                                                      {
                                                                          this.exportOpenDeliveryOrdersToolStripMenuItem,
                                                                          this.exportClosedDeliveryOrdersToolStripMenuItem
                                                                      });
            // 
            // exportOpenDeliveryOrdersToolStripMenuItem
            // 
            this.exportOpenDeliveryOrdersToolStripMenuItem.Name = "exportOpenDeliveryOrdersToolStripMenuItem";
            this.exportOpenDeliveryOrdersToolStripMenuItem.Size = new System.Drawing.Size(231, 22);
            this.exportOpenDeliveryOrdersToolStripMenuItem.Text = "Открытые";
            this.exportOpenDeliveryOrdersToolStripMenuItem.Click += new System.EventHandler(this.exportOpenDeliveryOrdersToolStripMenuItem_Click);
            // 
            // exportClosedDeliveryOrdersToolStripMenuItem
            // 
            this.exportClosedDeliveryOrdersToolStripMenuItem.Name = "exportClosedDeliveryOrdersToolStripMenuItem";
            this.exportClosedDeliveryOrdersToolStripMenuItem.Size = new System.Drawing.Size(231, 22);
            this.exportClosedDeliveryOrdersToolStripMenuItem.Text = "Закрытые";
            this.exportClosedDeliveryOrdersToolStripMenuItem.Click += new System.EventHandler(this.exportClosedDeliveryOrdersToolStripMenuItem_Click);
            // 
            // pluginsStripMenuItem
            // 
            this.pluginsStripMenuItem.Name = "pluginsStripMenuItem";
            this.pluginsStripMenuItem.Size = new System.Drawing.Size(231, 22);
            this.pluginsStripMenuItem.Text = "Плагины";
            this.pluginsStripMenuItem.Click += new System.EventHandler(this.pluginsStripMenuItem_Click);
            // 
            // toolStripSeparator
            // 
            this.toolStripSeparator.Name = "toolStripSeparator";
            this.toolStripSeparator.Size = new System.Drawing.Size(228, 6);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(231, 22);
            this.exitToolStripMenuItem.Text = "Выход";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // ServiceControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(10, 10);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Location = new System.Drawing.Point(-100, -100);
            this.Name = "ServiceControl";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "BrandInfo.Brand Cash Server Service Control";
            this.Load += new System.EventHandler(this.ServiceControl_Load);
            this.contextMenuTrayIcon.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
