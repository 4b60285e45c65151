using System;

namespace IPhoneRecovery.DcmiModule.Annotations
{
        /// <summary>
        /// ASP.NET MVC attribute. If applied to a parameter, indicates that the parameter is an MVC area.
        /// Use this attribute for custom wrappers similar to <c>System.Web.Mvc.Html.ChildActionExtensions.RenderAction(HtmlHelper, String)</c>.
        /// </summary>
        [AttributeUsage(AttributeTargets.Parameter)]
        public sealed class AspMvcAreaAttribute : PathReferenceAttribute
        {
                /// <summary>
                /// Bare use of the attribute goes through this constructor and leaves
                /// AnonymousProperty unassigned, so it reads as null.
                /// </summary>
                public AspMvcAreaAttribute() { }
                /// <summary>
                /// NotNull is only an annotation; nothing here checks the argument at run time, so
                /// callers must keep that promise themselves.
                /// </summary>
                public AspMvcAreaAttribute([NotNull] string anonymousProperty)
                {
                        AnonymousProperty = anonymousProperty;
                }

                /// <summary>
                /// The setter is private, so the value can only come from the constructor and stays
                /// fixed afterwards.
                /// </summary>
                [NotNull]
                public string AnonymousProperty { get; private set; }
        }

        /// <summary>
        /// ASP.NET MVC attribute. If applied to a parameter, indicates that the parameter is an MVC controller.
        /// If applied to a method, the MVC controller name is calculated implicitly from the context. Use this attribute for custom wrappers
        /// similar to <c>System.Web.Mvc.Html.ChildActionExtensions.RenderAction(HtmlHelper, String, String)</c>.
        /// </summary>
        [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
        public sealed class AspMvcControllerAttribute : Attribute
        {
                /// <summary>
                /// Bare use leaves AnonymousProperty unassigned, so code that reads it must allow
                /// for null.
                /// </summary>
                public AspMvcControllerAttribute() { }
                /// <summary>
                /// As with the area attribute, the argument is stored as given, with no run-time
                /// null check.
                /// </summary>
                public AspMvcControllerAttribute([NotNull] string anonymousProperty)
                {
                        AnonymousProperty = anonymousProperty;
                }

                /// <summary>
                /// Set only through the constructor; the private setter keeps it fixed afterwards.
                /// </summary>
                [NotNull]
                public string AnonymousProperty { get; private set; }
        }

        /// <summary>
        /// ASP.NET MVC attribute. Indicates that a parameter is an MVC Master. Use this attribute for custom wrappers similar to
        /// <c>System.Web.Mvc.Controller.View(String, String)</c>.
        /// </summary>
        [AttributeUsage(AttributeTargets.Parameter)]
        public sealed class AspMvcMasterAttribute : Attribute { }

        /// <summary>
        /// ASP.NET MVC attribute. Indicates that a parameter is an MVC model type. Use this attribute for custom wrappers similar to
        /// <c>System.Web.Mvc.Controller.View(String, Object)</c>.
        /// </summary>
        [AttributeUsage(AttributeTargets.Parameter)]
        public sealed class AspMvcModelTypeAttribute : Attribute { }

        /// <summary>
        /// ASP.NET MVC attribute. If applied to a parameter, indicates that the parameter is an MVC partial view.
        /// If applied to a method, the MVC partial view name is calculated implicitly from the context. Use this attribute for custom wrappers
        /// similar to <c>System.Web.Mvc.Html.RenderPartialExtensions.RenderPartial(HtmlHelper, String)</c>.
        /// </summary>
        [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
        public sealed class AspMvcPartialViewAttribute : PathReferenceAttribute { }

        /// <summary>
        /// ASP.NET MVC attribute. Allows disabling all inspections for MVC views within a class or a method.
        /// </summary>
        [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
        public sealed class AspMvcSupressViewErrorAttribute : Attribute { }

        /// <summary>
        /// ASP.NET MVC attribute. Indicates that a parameter is an MVC display template. Use this attribute for custom wrappers similar to
        /// <c>System.Web.Mvc.Html.DisplayExtensions.DisplayForModel(HtmlHelper, String)</c>.
        /// </summary>
        [AttributeUsage(AttributeTargets.Parameter)]
        public sealed class AspMvcDisplayTemplateAttribute : Attribute { }

        /// <summary>
        /// ASP.NET MVC attribute. Indicates that a parameter is an MVC editor template. Use this attribute for custom wrappers similar to
        /// <c>System.Web.Mvc.Html.EditorExtensions.EditorForModel(HtmlHelper, String)</c>.
        /// </summary>
        [AttributeUsage(AttributeTargets.Parameter)]
        public sealed class AspMvcEditorTemplateAttribute : Attribute { }

        /// <summary>
        /// ASP.NET MVC attribute. Indicates that a parameter is an MVC template. Use this attribute for custom wrappers similar to
        /// <c>System.ComponentModel.DataAnnotations.UIHintAttribute(System.String)</c>.
        /// </summary>
        [AttributeUsage(AttributeTargets.Parameter)]
        public sealed class AspMvcTemplateAttribute : Attribute { }

        /// <summary>
        /// ASP.NET MVC attribute. If applied to a parameter, indicates that the parameter is an MVC view.
        /// If applied to a method, the MVC view name is calculated implicitly from the context. Use this attribute for custom wrappers
        /// similar to <c>System.Web.Mvc.Controller.View(Object)</c>.
        /// </summary>
        [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
        public sealed class AspMvcViewAttribute : PathReferenceAttribute { }

        /// <summary>
        /// ASP.NET MVC attribute. When applied to a parameter of an attribute,
        /// indicates that this parameter is an MVC action name.
        /// </summary>
        /// <example><code>
        /// [ActionName("Foo")]
        /// public ActionResult Login(string returnUrl) {
        ///   ViewBag.ReturnUrl = Url.Action("Foo"); // OK
        ///   return RedirectToAction("Bar"); // Error: Cannot resolve action
        /// }
        /// </code></example>
        [AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter)]
        public sealed class AspMvcActionSelectorAttribute : Attribute { }

        /// <summary>
        /// <c>ASP.NET MVC attribute.</c> Indicates that a parameter or 
        /// a method is a Razor section. Use this attribute for custom 
        /// wrappers similar to 
        /// <c>System.Web.WebPages.WebPageBase.RenderSection(String)</c>.
        /// </summary>
        [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Method, Inherited = true)]
        public sealed class RazorSectionAttribute : Attribute { }
}
