/*
 * Holds one fixed table that maps text keys to the display strings a caller shows, filled once
 * when the class is first used and read through the public field. Despite the locale name, many
 * values are English, a few mix English and Chinese, and some keys are entered only as comments
 * beside the entries. Keys use a dotted naming pattern, such as "FormMessageRepad.showXML.Focus"
 * with a ".Tip" sibling, but the dots carry no meaning to the dictionary: each full string is a
 * separate flat key. No method here formats, falls back or switches locale, so all of that is up
 * to the reader of the table.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Common.lang
{
    /// <summary>
    /// Static table of interface texts for the Chinese locale, keyed by form, control or message
    /// names. Keys are case-sensitive because the dictionary uses the default string comparer, so a
    /// lookup must match a key's spelling and casing exactly, including the misspelled keys such as
    /// "SortAccend", "MessageRepadSignChecbox" and "checkBoxNoJumpCustomConstent". Correcting the
    /// spelling of a key here without changing every caller breaks those lookups.
    /// </summary>
    public static class Zh_cn
    {
        /// <summary>
        /// Public, mutable and not read-only, so any code can replace the whole table or add,
        /// change and remove entries after startup. Dictionary is not safe for concurrent writes,
        /// so changes made while other threads read it need outside locking. Indexing a missing key
        /// throws KeyNotFoundException; callers that may ask for an absent key should use
        /// TryGetValue.
        /// </summary>
        public static Dictionary<String, String> Default;

        /// <summary>
        /// The static constructor runs once, before the first access to Default, so the table is
        /// always filled before any lookup through this class. If building the table throws, the
        /// type becomes unusable for the rest of the process and every later access raises
        /// TypeInitializationException.
        /// </summary>
        static Zh_cn()
        {
            // The collection initializer calls Add once per entry, so entering a key that already
            // appears throws ArgumentException during static construction instead of overwriting
            // the earlier value. Placeholders inside values, such as "{total}" and "{current}" in
            // "ConvertIncomplete", "${Builder.fileName}" and the trailing "#" markers, are stored
            // as plain text; a caller must replace them itself, e.g. turning "{total}" into 500
            // and "{current}" into 320. Ampersands such as "&Open" and "R&egion:" are kept as part
            // of the value, and multi-line texts use "\r\n" breaks joined with +, so each value is
            // one string.
            Default = new Dictionary<String, String>()
            {
                { "DiskSpaceNotEnough", "磁盘空间不足" },
                { "ConvertIncomplete", "转换不完整：总长 {total}，只转换了 {current}" },
                { "Tv_Error_1", "TV 接口返回错误 1" },
                { "Tv_Error_2", "TV 接口返回错误 2" },
                { "SortAccend", "正序" },
                { "SortDescend", "倒序" },
                { "SortPattern", "添加时间/设备ID -> 按列" },
                { "SortPattern.Reverse", "按列 --| 添加时间/设备ID" },
                { "LoadDataSource", "&Open" },
                { "OpenLogFile", "打开日志文件" },
                { "CheckBoxHostSelectAllCaption", "Select   &All" },
                { "CheckBoxHostDeselectAllCaption", "Deselect &All" },
                { "ProductSelector.linkSelectAll", "全选" },
                { "ProductSelector.linkClear", "清除" },
                { "ProductSelectLabel", "&Product:" },
                { "VendorSelectLabel", "&Vendor:" },
                { "VersionSelectLabel", "&Version:" },
                { "RegionSelectLabel", "R&egion:" },
                { "CheckBoxMessageRegex", "&0:Bulk Message Monitoring With &Regular Expression ." },
                { "WildCharLabel", "&Wildcard:" },
                { "WildCharSelectOne", "Match with Wild &Card ( \"*\" Matches Any CharacterS, \"?\" Matches 1 Character )" },
                { "WildCharSelectAll", "Match &Any Messages ( Regardless of Content )" },
                { "WildCharNoInput", "Matching with Regular &Expression" },

                { "FormMessageRepad.CheckBoxAutoReloadCaption", "Reload this Message if &Consumed by Listening Task ." },
                { "FormMessageRepad.lblTipStateConnected", "O&pen" },
                { "IconLabelMessageCount.ToolTip", "Click to show only linked devices." },
                { "FormMessageRepad.Button_AutoRepeat.Caption", "Repeat every #" },
                { "FormBatchUpgradeWizard.CheckBoxUseTemplateCaption", "Create upgrade task from  #" },
                { "ToolStripReplaceTemp", "Restore setting from clipboard" },
                { "ToolStripReplaceClip", "Save setting to clipboard" },
                { "FormMessageRepad.ImportLog", "Import from log file" },
                { "ImportTip", "All XML messages in log files will be imported to memory for post signing."
                    + "\r\n\r\nInvalid messages are automatically discarded."
                    + "\r\nDuplicate messages are never imported."
                    + "\r\nImported messages are accecible from dropdown menu as other new messages."
                    + "\r\n"
                    + "\r\n"
                    + "\r\nDo you wish to import someone now ?" },
                { "FormMessageRepad.ContentType",
                    // 消息内容不支持XML签名.
                    "Message content doesnot support '<xml> signing."
                    // 在线客户线程不是唯一的，也不是有效的.
                    + "\r\nMulty-threading devices connection is not unique or vaild ."
                    + "\r\n"
                    + "\r\nhttp://host/smartv2/api/MEClient/Send"
                    + "\r\n"
                    // 要升级客户机，请"添加任务"弹出菜单或滚动头
                    + "\r\nTo upgrade your nodes, use 'Add Task' menu from context, or rolling tick header ."
                    // "继续进行实时监听吗?
                    + "\r\n"
                    + "\r\n"
                    + "\r\nContinue this live listening task ?"
                    // 继续实时监听。
                    + "\r\nElse to perform live liastening. " },
                { "FormBatchUpgradeWizard.lblStepByStepCaption", "Step 0 - Add up terminals then press 'Next' to step, <Backward> and <Foreward> buttons allow you to specific firmware have been used before." },
                { "FormMessageRepad.Text_TaskOverview",
                      "After this task is completed, the number of consumption data could be found, or none"
                      + "\r\nif nothing is there then exporting will be disabled . By right-click response buttons,"
                      + "\r\nyou can add tasks in turn, such as backup configuration, fixed terminal, export data,"
                      + "\r\nI want you to enjoy your remote management !例如：发送“备份配置”到所有终端，K15导出数据。" },
                { "MessageRepadDefaultMessage",
                      "The sample message was generated by SmartV2 from remote building (Not Included) . If you have"
                      + "\r\nany question, welcome to inquiry development team. You can only read Chinese and english,"
                      + "\r\nbut we can talk with you in english, next weeks . If we continue another"
                      + "\r\ntechnique support, remind us to add another language, just to prepare you better business .  "
                      + "\r\nPS: If you need to handle binary files, you shoud replies K16.dll , there are examples and"
                      + "\r\nsource could be found in '${Builder.fileName}' .  " },
                { "FormMessageRepad.OpenRecord", "&Open Saved Messages.rec" },
                {"MessageSource.Nothing", "No effective responses were received ."},
                {"MessageSource.Error", " could not connect with host, you can choose 'Schedule task' function to wait forever ."},
                { "FormMessageRepad.Panel_addMessageSend", "Add command '&CC' to this message when sending(copy current listeners)" },//  一键下发控制单，在发送的消息中追加 '&CC' (对所有监听设备撤送指令)
                {"FormMessageRepad.v_autorepeat",
                    "Repeat command every V minute(s), with command when SITEID is all.\r\nIf Time Faster Enough , sigle one tasks,just enter 180*28 like times to save memory, otherwise add multiple tasks."},
                //重复指令的频率是V分钟，SITEID为全零时重复指令。
                //如果时间足够长，可以输入180*28等的乘积，减少任务数目，节约内存。否则请按需添加任务集合
                {"OperatorMustBeRegistered", "You have no permission to access customer services out, please contact admin. If you had tasks done without errors and ever troubled, maybe you had visited deactived web services in the protocal, see Wev.ashx."},
                {"SmartTaskQueueCheckBoxLabel", "Saturday Evening (Monthly Self Calibratation)" },
                {"TaskQueueCountMessage", "When this complete, there will be attach scale sheet in single row ."},//任务完成后，在每一单元格的括号显示消息的数量？比如 任务名称（10）"
                {"FormWizardPage2Text3",
                    "In order to complete this job, prepare the final before click, and prohibited the report during session ."
                    +"\r\nIn operation, when failed or the error message, restuse all Mode devices. Device tired of waiting will retry like "
                    +"manual sending ."
                    +"\r\nTime-consuming of the task, depends entirely on the amount of optimized field controller."
                    +"\r\nLook for effective devices so much that the tasks like per account for once ."},
                {"MessageRepadSignChecbox",
                    "When max data length is 0x40, the signed message can not open transmit table over 0x10. Please continue?"},
                {"gzip_et_could_not_decompress_packet",
                    "data validity check failed. Maybe source was altered, or transfer error after compressed ."},
                {"FormMessageRepad.RepeatTextRemindNoTasks", "No task founds ."},
                { "FormMessageRepad.ShowMessageCount", "Show the number of self check result messages ." },//启"表格显示状态栏"，显示每个终端的自检结果数
                {"FormBatchUpgradeWizard.linkFirmwareShowLog",
                    "All topics defined here will be displayed in favorite case next time when SmartV2 restarts.\r\n"
                    +"Entry marked 0 as it's offered send by user alone, marked 1 if auto-sending when proceed .\r\n"
                    +"If you might long to SmartV2 ,remind us to supply terminal firmware update request by contact business\r\n"
                    +"leader . If unable to prepare SmartV2 like before, just contact device maker, because we are very busy\r\n"
                    +"direct communications to to contact wiki admins to document workarounds?"},
                {"FormMessageRepad.errCheckSHA1Fail", "md5 checksum failed." },
                {"FormMessageRepad.Tip_Invalid_Data_Type", "Please select a variable that can be assigned, so as to derive value to the new attribute,"
                    + "IP address, MAC address, date time, etc., have been defined in SmartV2."
                    + "\r\nTo defined or derive variable value to new attribute, please enter the data structure. To access a macro defined by"
                    + "SmartV2, you can start with '${' directly... For example without starting 's' , To access from '${USER.DISK.socket.file}' , "
                    + "you should add the structure in left panel as"
                    + "\r\n(Blue Scalar): USER.DISK.socket.file "
                    + "\r\nor (Red Structure): USER.DISK@ "   },
                {"FormMessageRepad.Tip_Do_Not_Know_SITEID_Position","You want to derive the SITEID dynamically, could not be able to"
                    + " analyze requests from the 'Specification.> Agreement', didnot Tell where the kernel start, you'd better contact"
                    + " protocol maintainer to suggest this mechanism, so that SmartV2 express can derive correctly an immutable analysis"
                    + " due to constraints from protocol specification kernel, since SmartV2 will generate the response by the order of"
                    + " the char shows in the agreement after head interception." },
                {"FormMessageRepad.a1ManageCheckBox",
                      "Indicates that each line of the prompt status deals with messages immediately after receiving it, it can improve"
                      + "\r\nthe real-time display speed, but it will slow down the interface, the speed will increase with the length of the"
                      + "\r\nmessage. This option can be combined with 'Reply lost', when"
                      + "\r\nthe capacity is sufficient, you should enable this, to improve the experience ." },
                {"FormBatchUpgradeWizard.lblTaskRate", "Limit the rate of completing multiple tasks. Please consider the speed of the"
                    + "\r\nfirst keep-alive packet, the response time between the messages, and the actual time required to complete upgrade. "
                    + "\r\n [*notice*] The device may interrupt automatically, especially in intensive business operation, please account"
                    + "\r\nnormal failure rate, even if there is no error, the controller buffer is also limited. and then look into failed nodes" },
                {"FormMessageRepad.a2MessageExportSaveFileProgress", "Files is synchronizing to the external storage device..."},
                {"FormMessageRepad.a3FileBuildScope", "Number Compare" },
                {"MessageIDChecbox.Checked", "Generate sequence number" },
                {"MessageIDChecbox.Unchecked", "Force Use Message ID Manually" },
                {"messageid", "Message ID" },
                {"messageid.new", "next message" },
                {"messageid.new.tip", "no ID task can be executed again？" },
                {"messageid.new.random",
                    "Generate the next message number randomly. To prevent synchronization is not waiting, you may "
                    +"consider the option to reduce the MESSAGEID , or improve broadcast frequency . It's under consideration "
                    +"that should prohibit NO-ID train behind, or restuse ON when all received end, and then restuse it at this time."},
                {"FormMessageRepad.sentMode.broadcastSection",
                      "The individual application layer broadcast segment, declares the logging control. By right-click this control"
                      + "\r\nyou can view, the main client and lead proxy broadcast segment .\r\n\r\n"
                      + "Please do special applications in the broadcast segment, unless you are specifically for the station, it does"
                      + "\r\n not accept outside requests with other broadcast segment, sending data outside will be discarded . For"
                      + "\r\nexample: board sends the issue that the control signal to trigger a siren port, people have to send data outside in,"
                      + "\r\nis inefficient, would rather receive the broadcast from network with other files .\r\n\r\n"
                      + "Select site distribution, regardless of whether the receiver, you can right click to choose a group add sender.\r\n"
                      + "Currently sent is:  " },
                {"messageid.tip.notice", "Please note whether the identity needs to receive or not, application response" },
                {"FormMessageRepad.send.InvalidFormat", "message format error" },
                {"FormBatchUpgradeWizard.LblTimeTipTaskSending", "Please select the terminal controller that supports the message format and waiting for response.\r\n"
                      + "Millisecond package was found sending task scheduler. After several attempts, you can get a keep-alive package or effective byte data .\r\n"
                      + "Other protocol adaption library can quickly pass to bulk package firmware. See README.md, configuration/mode/boost.\r\n"
                      + "Special replies sent to SmartV2 from the terminal with the command, you can bind the levels of the immediately response when received\r\n"},
                {"MessageIDChecbox.Tip", "Choose not auto generating ID if receiver cannot resolve SN from MESSAGEID . Impact the effect of next messages ."},
                {"FormMessageRepad.checkBoxNoJumpCustomConstent", "Read current message content" },
                {"FormMessageRepad.checkBoxNoJumpCustomConstent.Tip", "Left serial-port's current messge content" },
                {"FormMessageRepad.checkBoxNoJumpCustomConstent.jsTip", "Default left serial-port's current messge content" },
                {"FormMessageRepad.panelNoJumpCustomConstent.Tip", "Don't jump to messages selects screen, it becomes a fixed view." },
                {"FormMessageRepad.showXML.isCustomConsentChecked", "Display the report, say to read message content" },
                {"FormMessageRepad.showXML.isCustomConsentChecked.Tip", "Left serial-port's current messge content & millisecond" },
                {"FormMessageRepad.showXML.Focus", "Focus on current messge content & millisecond" },
                {"FormMessageRepad.showXML.Focus.Tip", "The contents to send this time may vary greatly, thus the left content is fixed." },
                {"FormManager.trigDataTransmitInitiativeTask",
                    "Signal needs to get started manually a transmission function. "
                    +"In this case, task scheduler automatically triggers batch task.\r\n"
                    +"The method is defined in the configuration file to extend firmware-updating mechanism. "
                    +"If using the watchdog manager while running , get repeat until\r\n"
                    +"an asynchronous message received. "},
                {"new.cache.tip", "Message has been cached instead. The received messages,\r\n"
                    +"after successful message deliver to a target, the original message\r\n"
                    +"will be rescued back, resume the old list high output performance\r\n"
                    +"for large file list. In a new file, you can view a new cache from\r\n"
                    +"menu SelectFile, for instance" },
                {"new.cache.xml", "All XML messages in log files will be imported to temporary tables "
                    +"for post signing. Invalid messages are automatically discarded. Duplicate messages "
                    +"are never imported. "}

            };

        }

    }
}
