-- SQL Server stand-in seed for tests/dev (not the real server): the target instance (no logins or users of the source).
CREATE LOGIN [sa] WITH PASSWORD = N'Target#Sa1', CHECK_POLICY = OFF;
EXEC sp_addsrvrolemember N'sa', N'sysadmin';
CREATE DATABASE [Sales];
CREATE DATABASE [HR];
CREATE DATABASE [Staging];

USE [Sales];
CREATE SCHEMA [reporting] AUTHORIZATION [dbo];
CREATE TABLE [dbo].[Orders] ([Id] int NOT NULL PRIMARY KEY, [Customer] nvarchar(100) NULL, [Total] decimal(18, 2) NULL);
CREATE TABLE [reporting].[Summary] ([Day] date NOT NULL, [Total] decimal(18, 2) NULL);
CREATE ROLE [SalesReaders] AUTHORIZATION [dbo];

USE [HR];
CREATE TABLE [dbo].[Employees] ([Id] int NOT NULL PRIMARY KEY, [Name] nvarchar(200) NOT NULL);

USE [master];
