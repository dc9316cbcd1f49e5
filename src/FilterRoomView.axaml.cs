/*
 * When the view loads with a FilterRoomViewModel as its DataContext, it fills two keyword lists. A
 * background thread asks HttpService for the cloud keyword list and, on a zero response code,
 * replaces SystemKeyList and shows a toast with the count. The local KeyList is rebuilt from the
 * registry on the UI thread, and errors in either part are swallowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Material.Icons;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using DreadHunger.Models;
using DreadHunger.Services;
using DreadHunger.ViewModels;
using System.Threading;

namespace DreadHunger;

public partial class FilterRoomView : UserControl
{
    public FilterRoomView()
    {
        InitializeComponent();
    }
     /// <summary>
     /// 页面加载时
     /// </summary>
    private void UserControl_Loaded(object? sender, RoutedEventArgs e)
    {
        //显示数据
       
      if (DataContext is FilterRoomViewModel viewModel)
      {
          // The request runs on a background thread so the HTTP call does not block the UI, and
          // IsBackground lets the process exit without waiting for it.
          new Thread(() =>
          {
              try
              {
                  HttpService.SendMessage(new Message() { Content = "关键词列表", Nickname = "过滤器请求", Player = "过滤器请求" }, out var response);
                  if (response.Code == 0)
                  {
                      viewModel.SystemKeyList.Clear();
                      var array = response.Message.Split(';');
                      if (array.Count() > 0)
                      {
                          foreach (var s in array)
                          {
                              // For example, "a;;b;" splits into "a", "", "b" and "", and only "a"
                              // and "b" are added.
                              if(string.IsNullOrWhiteSpace(s)) continue;
                              viewModel.SystemKeyList.Add(s);
                          }
                          // The toast is marshalled through the UI dispatcher because this code
                          // runs off the UI thread.
                          Dispatcher.UIThread.InvokeAsync(() =>
                          {
                              viewModel.ToastManager.CreateSimpleInfoToast().WithTitle("通知")
                                  .WithContent("已从云端 加载了" + viewModel.SystemKeyList.Count + "条数据").Queue();
                          });
                      }
                    
                  }

              }
              catch (Exception)
              {
                  //未连接 or 非法指令
              }
             
          })
          {IsBackground = true}.Start();
          
          viewModel.KeyList.Clear();
          try
          {
              // Each registry key is wrapped with a reference back to the parent view model, and
              // if reading fails partway, the keys added so far stay in the list.
              foreach (var key in viewModel.ReadFromRegistry())
              {
                  viewModel.KeyList.Add(new KeyInfoViewModel(key,viewModel));
              }
          }
          catch (Exception)
          {
              
          }
         
      }
    }
}
