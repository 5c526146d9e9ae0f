// Stand-in for Telerik.Web.UI.RadWindowManager (Telerik UI for ASP.NET AJAX): the page's window manager. It renders its windows and the script functions radalert and radconfirm (and radopen for a page), which show a message or a question in a popup block and pass the answer to the callback.
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    [ParseChildren(true)]
    [PersistChildren(false)]
    public class RadWindowManager : WebControl
    {
        private readonly RadWindowCollection windows = new RadWindowCollection();

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public RadWindowCollection Windows { get { return windows; } }

        public string Skin { get; set; }
        public bool Modal { get; set; }
        public bool VisibleStatusbar { get; set; }
        public bool VisibleTitlebar { get; set; } = true;
        public bool ReloadOnShow { get; set; }
        public bool DestroyOnClose { get; set; }
        public bool ShowContentDuringLoad { get; set; }
        public bool EnableShadow { get; set; }
        public bool KeepInScreenBounds { get; set; }
        public bool PreserveClientState { get; set; }
        public string OnClientClose { get; set; }
        public string OnClientShow { get; set; }
        public WindowBehaviors Behaviors { get; set; } = WindowBehaviors.Default;
        public RenderMode RenderMode { get; set; }

        protected override void CreateChildControls()
        {
            Controls.Clear();
            // The manager's own settings, such as Modal, Skin and Behaviors, are never copied to
            // these windows in this stub, unlike Telerik's RadWindowManager, whose windows inherit
            // them.
            foreach (RadWindow window in windows)
            {
                Controls.Add(window);
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            EnsureChildControls();
            base.OnPreRender(e);
        }

        protected override HtmlTextWriterTag TagKey { get { return HtmlTextWriterTag.Div; } }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            base.RenderContents(writer);
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "text/javascript");
            writer.RenderBeginTag(HtmlTextWriterTag.Script);
            writer.Write(ClientScript);
            writer.RenderEndTag();
        }

        /// <summary>
        /// Here radopen never looks for a window of that name in Windows and always shows a fixed
        /// 800 by 420 box, and setSize, center and show on the returned object do nothing, unlike
        /// Telerik's radopen, which opens that RadWindow.
        /// </summary>
        private const string ClientScript = @"(function(){
    function box(html,w,h,title,buttons,done){var d=document.createElement('div');d.className='RadWindow rwAlert';
    d.style.cssText='position:fixed;left:50%;top:30%;transform:translate(-50%,0);background:#fff;border:1px solid #888;padding:8px;z-index:10000;'+(w?'width:'+w+'px;':'')+(h?'min-height:'+h+'px;':'');
    var t=document.createElement('div');t.className='rwTitlebar';t.appendChild(document.createTextNode(title||''));d.appendChild(t);
    var c=document.createElement('div');c.className='rwDialogText';c.innerHTML=html||'';d.appendChild(c);
        var wnd={get_popupElement:function(){return d;},close:function(v){if(d.parentNode){d.parentNode.removeChild(d);}if(done){done(v);}},setSize:function(){},center:function(){},show:function(){},set_title:function(x){t.innerHTML='';t.appendChild(document.createTextNode(x));}};
    buttons.list.forEach(function(b){var k=document.createElement('button');k.type='button';k.appendChild(document.createTextNode(b.text));k.onclick=function(){wnd.close(b.value);};d.appendChild(k);});
    document.body.appendChild(d);return wnd;}
    window.radalert=function(text,w,h,title,cb){return box(text,w,h,title,{list:[{text:'OK',value:true}]},cb);};
    window.radconfirm=function(text,cb,w,h,caller,title){return box(text,w,h,title,{list:[{text:'OK',value:true},{text:'Cancel',value:false}]},cb);};
        window.radopen=function(url,name){var f='<iframe src=""'+url+'"" style=""width:100%;height:400px;border:0""></iframe>';return box(f,800,420,name||'',{list:[{text:'Close',value:null}]});};
    window.GetRadWindowManager=function(){return {open:window.radopen,radalert:window.radalert,radconfirm:window.radconfirm};};
    })();";
    }
}
