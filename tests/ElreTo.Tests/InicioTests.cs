/*
 * This test checks that launching on a device seeded with only a settings row shows the login
 * page, loads the saved colours into the app resources and the status bar, and creates a table for
 * every model.
 */
using System;
using ElreTo.Models;
using ElreTo.Pages.Login;
using SQLite;
using Xunit;

namespace ElreTo.Tests
{
    public class InicioTests
    {
        [Fact]
        public void Lancar_MostraLoginCriaTabelasEAplicaTemaGravado()
        {
            using var aparelho = new Aparelho();
            using (var db = new SQLiteConnection(aparelho.Banco))
            {
                db.CreateTable<ConfigSistemaModel>();
                // Only the settings table exists before launch, so finding the other tables
                // afterwards proves the launch created them.
                db.Insert(new ConfigSistemaModel { Id = 1, PrimaryColor = "#123456", TertiaryColor = "#654321" });
            }

            aparelho.Lancar();

            Assert.IsType<LoginPage>(Hospedeiro.Pagina);
            var recursos = Xamarin.Forms.Application.Current.Resources;
            Assert.Equal(Xamarin.Forms.Color.FromHex("#123456"), recursos["PrimaryColor"]);
            Assert.Equal(Xamarin.Forms.Color.FromHex("#654321"), recursos["TertiaryColor"]);
            // The status bar colour reads as full-alpha ARGB, so #123456 becomes #FF123456.
            Assert.Equal("#FF123456", Hospedeiro.Atual.Window.StatusBarColor.ToString());
            using (var db = new SQLiteConnection(aparelho.Banco))
            {
                // Tables are matched by each model's mapped table name rather than its class name.
                var tabelas = db.QueryScalars<string>("select name from sqlite_master where type = 'table'");
                foreach (var modelo in new[] { typeof(ConfigImpressoraModel), typeof(ConfigSistemaModel), typeof(EmpresaModel), typeof(InventarioModel),
                    typeof(LicencaModel), typeof(LogModel), typeof(MercadoriaModel), typeof(MercadoriaAuditoria), typeof(MercadoriaInventario) })
                    Assert.Contains(db.GetMapping(modelo).TableName, tabelas);
            }
        }
    }
}
